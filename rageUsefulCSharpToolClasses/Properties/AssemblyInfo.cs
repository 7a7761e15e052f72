using System.Runtime.CompilerServices;

// The tests reach SearchRichTextBox, which is internal.
[assembly: InternalsVisibleTo("Tests")]
