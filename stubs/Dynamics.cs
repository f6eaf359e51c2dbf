// Stand-in for the Dynamics GP host's COM interop namespace (Dynamics), which cannot be had here.
// SalesDocument.cs names it in its usings but calls nothing from it.
namespace Dynamics { }
