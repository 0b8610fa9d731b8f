/*
 * Represents a path into nested data as a list of name and index elements that always ends with
 * the EndOfPath sentinel. Paths come from a string through the nested StringParser, from an
 * element sequence, or from other paths through the child, parent and + operations. Each of those
 * strips or keeps the sentinel and lets the element constructor restore it. PathString is either
 * the trimmed input text or is rebuilt lazily from the elements and cached.
 */
namespace Lordatec.Framework;

using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// Datenpfad, um in zusammengesetzten Objekten ein Element selektieren zu können
/// </summary>
public class DataPath
{
    /// <summary>
    /// Syntax characters: a dot separates names and brackets enclose a decimal index; none of them
    /// may appear inside a name.
    /// </summary>
    private const char NameSeparatorChar = '.';
    private const char IndexStartChar = '[';
    private const char IndexEndChar = ']';

    private readonly IList<DataPathElement> _elements;

    /// <summary>
    /// Cached text for PathString; the string constructor sets it from the trimmed input, and
    /// otherwise it is filled on the first read.
    /// </summary>
    private string? _pathString;

    /// <summary>
    /// Konstruiert einen leeren Pfad
    /// </summary>
    public DataPath()
    {
        this._elements = new List<DataPathElement> { DataPathElement.EndOfPath };
    }

    /// <summary>
    /// Konstruiert einen Pfad
    /// </summary>
    /// <param name="pathString">Der auszuwertende Pfad</param>
    public DataPath( string? pathString )
    {
        this._elements = new List<DataPathElement>();
        this._pathString = pathString;

        // PathString returns this trimmed text as given, so a path built from a string reports its
        // input text rather than a rebuilt form; null stays null and is rebuilt as an empty string
        // later.
        this._pathString = this._pathString?.Trim();

        // Parses one element at a time until the parser reports EndOfPath, then appends that
        // sentinel; a null or blank string yields just the sentinel. For example, "a.b[2]" gives
        // Name a, Name b, Index 2, EndOfPath.
        var stringParser = new StringParser(pathString);
        var element = stringParser.NextElement();

        while (element != DataPathElement.EndOfPath)
        {
            this._elements.Add(element);
            element = stringParser.NextElement();
        }

        this._elements.Add(DataPathElement.EndOfPath);
    }

    /// <summary>
    /// Konstruiert einen Pfad
    /// </summary>
    /// <param name="elements">Die Abfolge von Elementen, aus der der Pfad bestehen soll</param>
    public DataPath(IEnumerable<DataPathElement> elements)
    {
        Check.ArgumentNotNull(elements, nameof(elements));

        this._elements = elements.ToList();

        // Appends the sentinel when the sequence is empty or does not already end with it, so
        // callers may pass elements with or without it.
        if ((this._elements.Count == 0) || (this._elements[this._elements.Count - 1].Type != DataPathElementType.EndOfPath))
            this._elements.Add(DataPathElement.EndOfPath);
    }

    /// <summary>
    /// Liefert die kanonische Zeichenkettendarstellung zurück.
    /// </summary>
    public string PathString
    {
        get
        {
            return this._pathString ?? (this._pathString = this.BuildPathString());
        }
    }

    private string BuildPathString()
    {
        // Names are joined with a dot only after earlier text, and indexes are appended in
        // brackets without a separator; e.g. Name a, Index 0, Name x gives "a[0].x".
        var sb = new StringBuilder();

        foreach (var e in this._elements)
        {
            switch (e.Type)
            {
                case DataPathElementType.Name:
                    if ( sb.Length > 0)
                        sb.Append(NameSeparatorChar);
                    sb.Append(e.Name);
                    break;

                case DataPathElementType.Index:
                    sb.Append(IndexStartChar);
                    sb.Append(e.Index);
                    sb.Append(IndexEndChar);
                    break;

                case DataPathElementType.EndOfPath:
                    break;

                // Reached only for an element type outside the three handled cases.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Pfad relativ zum Kindelement.
    /// </summary>
    public DataPath ChildRelativePath
    {
        get
        {
            // Drops the first element; on an empty path this leaves nothing, the constructor
            // restores the sentinel, and the result is again empty.
            return new DataPath(this._elements.Skip(1));
        }
    }

    /// <summary>
    /// Pfad relativ zum übergeordneten Element.
    /// </summary>
    public DataPath ParentPath
    {
        get
        {
            // An empty path is refused, detected by the sentinel being the first element.
            Check.State(this._elements[0] != DataPathElement.EndOfPath,"Cannot return ParentPath of an empty path");

            // Takes all but the last real element and the sentinel, which the constructor re-adds:
            // [a, b, End] has count 3, so it takes [a]; a one-element path becomes empty.
            return new DataPath(this._elements.Take(this._elements.Count - 2));
        }
    }

    /// <summary>
    /// Erzeugt einen Pfad relativ vom aktuellen Pfad aus den benannten Kindelement.
    /// </summary>
    /// <param name="child">Name des Kindelements.</param>
    /// <returns>Der Datenpfad.</returns>
    public DataPath GetPathForChild(string child)
    {
        // Copies the elements up to the sentinel, appends the named child and lets the constructor
        // re-add the sentinel; "a" with child "b" gives "a.b".
        return new DataPath(this._elements.TakeWhile(e => e != DataPathElement.EndOfPath).Concat(new[] { new DataPathElement(child) }));
    }

    /// <summary>
    /// Erzeugt einen Pfad relativ vom aktuellen Pfad aus dem indizierten Kindelement.
    /// </summary>
    /// <param name="child">Index des Kindelements.</param>
    /// <returns>Der Datenpfad.</returns>
    public DataPath GetPathForChild(int child)
    {
        // Same as the name overload; "a" with child 3 gives "a[3]".
        return new DataPath(this._elements.TakeWhile(e => e != DataPathElement.EndOfPath).Concat(new[] { new DataPathElement(child) }));
    }

    /// <summary>
    /// Elemente des Pfads.
    /// </summary>
    public IEnumerable<DataPathElement> Elements
    {
        get
        {
            // Exposes the internal list, including the trailing EndOfPath.
            return this._elements;
        }
    }

    /// <summary>
    /// Liefert das erste, erste Element des Datenpfads zurück.
    /// </summary>
    public DataPathElement FirstElement => this._elements[0];

    /// <summary>
    /// Liefert das letzte Element des Datenpfads zurück.
    /// </summary>
    public DataPathElement LastElement => this._elements.LastOrDefault(e => e.Type != DataPathElementType.EndOfPath);

    /// <summary>
    /// Verknüpfung zweier Pfade durch den <c>+</c>-Operator.
    /// </summary>
    /// <param name="head">Erster Datenpfad.</param>
    /// <param name="tail">Zweiter Datenpfad.</param>
    /// <returns>Resultierender Datenpfad.</returns>
    public static DataPath operator +( DataPath head, DataPath tail)
    {
        // Either operand may be null, and then the other is returned as is; both null is rejected
        // by the argument check.
        Check.Argument((head != null) || (tail != null), "!(head == null && tail == null)");

        if (head == null)
            return tail;

        if (tail == null)
            return head;

        // The head's sentinel is dropped and the tail supplies its own, so "a" + "b[1]" gives Name
        // a, Name b, Index 1, EndOfPath.
        return new DataPath(head.Elements.TakeWhile(pe => pe != DataPathElement.EndOfPath).Concat(tail.Elements));
    }

    /// <summary>
    /// Reads one element per NextElement call from a trimmed copy of the text and keeps its
    /// position in _curPos; after the end it keeps returning EndOfPath.
    /// </summary>
    private class StringParser
    {
        private static readonly char[] SpecialChars = {
            NameSeparatorChar,
            IndexStartChar,
            IndexEndChar
        };

        private readonly string? _path;

        private int _curPos;
        private DataPathElement? _curElement;

        public StringParser(string? path)
        {
            this._path = path;
            this._path = this._path?.Trim();

            this._curPos = 0;
        }

        public DataPathElement NextElement()
        {
            if (string.IsNullOrEmpty(this._path) || (this._curPos >= this._path.Length) )
            {
                this._curElement = DataPathElement.EndOfPath;

                return this._curElement.Value;
            }

            var doSkipBack = false;

            // A dot before a name is consumed, and the flag then forbids an index right after it,
            // so "a.[0]" and the trailing dot in "a." both end in a FormatException.
            if (this._path[this._curPos] == NameSeparatorChar)
            {
                this._curPos += 1;

                doSkipBack = true;
            }

            if (! doSkipBack &&  (this._path[this._curPos] == IndexStartChar))
            {
                this._curPos += 1;

                var start = this._curPos;

                // Collects decimal digits after '['; any other character before ']', as in "[-1]",
                // or a missing ']' throws, and "[]" fails in uint.Parse on the empty text.
                while ((this._curPos < this._path.Length) && char.IsDigit(this._path[this._curPos]))
                    this._curPos += 1;

                if ((this._curPos >= this._path.Length) || (this._path[this._curPos] != IndexEndChar))
                    throw new FormatException("Malformed data path: " + this._path);

                this._curElement = new DataPathElement((int)uint.Parse(this._path.Substring(start, (this._curPos - start))));

                this._curPos += 1;

                return this._curElement.Value;
            }

            // A name runs until a special, whitespace or control character. The leading dot is
            // optional, so ".a" parses like "a", while whitespace inside the path, as in "a b",
            // leads to the final FormatException.
            if ((this._curPos < this._path.Length) && IsNameStartChar(this._path[this._curPos]))
            {
                var start = this._curPos;

                do
                {
                    this._curPos += 1;
                }
                while ((this._curPos < this._path.Length) && IsNameChar(this._path[this._curPos]));

                this._curElement = new DataPathElement(this._path.Substring(start, (this._curPos - start)));

                return this._curElement.Value;
            }

            throw new FormatException("Malformed data path: " + this._path);
        }

        private static bool IsNameStartChar(char ch)
        {
            return IsNameChar(ch);
        }

        private static bool IsNameChar(char ch)
        {
            // Name characters are everything except the three special characters, whitespace and
            // control characters, so digits and other symbols are allowed, also at the start.
            return SpecialChars.Contains(ch) == false &&
                    char.IsWhiteSpace(ch) == false &&
                    char.IsControl(ch) == false;
        }
    }
}
