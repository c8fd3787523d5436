// Stand-in for XNA Framework 3.1: lets the project's tests reach the stand-in's internal hooks.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Privates.Tests")]
