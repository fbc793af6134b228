using System.Runtime.CompilerServices;

// The start program and the tests reach the add-in's internal classes (SingletonUser).
[assembly: InternalsVisibleTo("BelvenixStart")]
[assembly: InternalsVisibleTo("Belvenix.Tests")]
