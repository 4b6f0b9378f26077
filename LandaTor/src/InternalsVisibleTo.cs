// The viewer's tests reach its internal classes (the open video wizard's search rules and forms).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Viewer.Tests")]
