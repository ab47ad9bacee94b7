// Stand-in for the export engines of Syncfusion's grid: CSV, XLSX through MiniExcel, and a small PDF table
// writer (the served PDF packages need font files or refuse Danish letters with their built-in fonts).
using System.Data;
using System.Globalization;
using System.Text;
using MiniExcelLibs;

namespace Stubs.Blazor.Sf;

internal static class GridExport
{
    public static byte[] Csv(string[] head, List<object?[]> rows)
    {
        var text = new StringBuilder();
        foreach (var line in rows.Select(r => r.Select(Fields.Text)).Prepend(head))
            text.Append(string.Join(",", line.Select(Quote))).Append("\r\n");
        return Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(text.ToString())).ToArray();
    }

    private static string Quote(string value) =>
        value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";

    /// <summary>Numbers, dates and booleans keep their type; other values are written as text.</summary>
    public static byte[] Xlsx(string[] head, List<object?[]> rows)
    {
        var table = new DataTable();
        foreach (var name in head)
        {
            var unique = name;
            for (var n = 2; table.Columns.Contains(unique); n++) unique = $"{name} ({n})";
            table.Columns.Add(unique, typeof(object));
        }
        foreach (var row in rows)
            table.Rows.Add(row.Select(v => v is double or int or long or decimal or bool or DateTime ? v : Fields.Text(v)).ToArray());
        using var stream = new MemoryStream();
        stream.SaveAs(table);
        return stream.ToArray();
    }

    /// <summary>A landscape A4 table in Helvetica (WinAnsi), one line per row, cut to its column's width.</summary>
    public static byte[] Pdf(string[] head, List<object?[]> rows)
    {
        const int W = 842, H = 595, M = 30, LineHeight = 13, FontSize = 8;
        var columnWidth = (W - 2.0 * M) / Math.Max(1, head.Length);
        var fit = Math.Max(3, (int)(columnWidth / (FontSize * 0.55)));
        var perPage = (H - 2 * M) / LineHeight - 1;
        var lines = rows.Select(r => r.Select(Fields.Text).ToArray()).ToList();
        var pages = new List<string>();
        for (var start = 0; start == 0 || start < lines.Count; start += perPage)
        {
            var content = new StringBuilder("0.5 w\n");
            double y = H - M - FontSize;
            Line(content, head, y, "F2");
            content.Append(Invariant($"{M} {y - 4} m {W - M} {y - 4} l S\n"));
            foreach (var line in lines.Skip(start).Take(perPage)) Line(content, line, y -= LineHeight, "F1");
            pages.Add(content.ToString());
        }

        var objects = new List<string>
        {
            "<</Type/Catalog/Pages 2 0 R>>",
            $"<</Type/Pages/Kids[{string.Join(" ", pages.Select((_, i) => $"{5 + 2 * i} 0 R"))}]/Count {pages.Count}>>",
            "<</Type/Font/Subtype/Type1/BaseFont/Helvetica/Encoding/WinAnsiEncoding>>",
            "<</Type/Font/Subtype/Type1/BaseFont/Helvetica-Bold/Encoding/WinAnsiEncoding>>",
        };
        for (var i = 0; i < pages.Count; i++)
        {
            objects.Add($"<</Type/Page/Parent 2 0 R/MediaBox[0 0 {W} {H}]/Resources<</Font<</F1 3 0 R/F2 4 0 R>>>>/Contents {6 + 2 * i} 0 R>>");
            objects.Add($"<</Length {pages[i].Length}>>stream\n{pages[i]}\nendstream");
        }
        // Every character is one byte (WinAnsi), so string lengths are byte offsets.
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Count; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets) pdf.Append($"{offset:D10} 00000 n \n");
        pdf.Append($"trailer\n<</Size {objects.Count + 1}/Root 1 0 R>>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.Latin1.GetBytes(pdf.ToString());

        void Line(StringBuilder content, string[] cells, double y, string font)
        {
            for (var i = 0; i < cells.Length; i++)
            {
                var text = cells[i].Length <= fit ? cells[i] : cells[i][..(fit - 1)] + "…";
                content.Append(Invariant($"BT /{font} {FontSize} Tf {M + i * columnWidth:0.##} {y:0.##} Td (")).Append(WinAnsi(text)).Append(") Tj ET\n");
            }
        }
    }

    private static string Invariant(FormattableString text) => text.ToString(CultureInfo.InvariantCulture);

    // Windows-1252 characters at 0x80-0x9F, in code order; \0 marks unused codes.
    private const string Cp1252 = "€\0‚ƒ„…†‡ˆ‰Š‹Œ\0Ž\0\0‘’“”•–—˜™š›œ\0žŸ";

    /// <summary>Maps text to WinAnsi codes (one char per byte) and escapes it for a PDF string.</summary>
    private static string WinAnsi(string text)
    {
        var result = new StringBuilder(text.Length);
        foreach (var c in text)
        {
            var index = c < 0x80 ? -1 : Cp1252.IndexOf(c);
            result.Append(c switch
            {
                '(' or ')' or '\\' => "\\" + c,
                < ' ' => " ",
                < (char)0x80 or (>= (char)0xA0 and <= (char)0xFF) => c.ToString(),
                _ when index >= 0 => ((char)(0x80 + index)).ToString(),
                _ => "?",
            });
        }
        return result.ToString();
    }
}
