/*
 * Reacts to a string attached property set on a RichTextBox by splitting the string into bracketed
 * and plain segments, building an RTF document from them and loading it as the box's whole
 * content. Elements that are not a RichTextBox are left unchanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Text;
using System.IO;
using System.Runtime.CompilerServices;

namespace IxviVex.UI;
public class RichTextProperty : BaseAttachedProperty<RichTextProperty, string>
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        
        RichTextBox richTextBox = null;
        if (sender is RichTextBox)
        {
            richTextBox = sender as RichTextBox;
        }

        if (richTextBox == null)
            return;

        string BoldGreenText = "@";
        string BoldBoldGreenText = "#";

        bool isVariable = false;
        StringBuilder varText = new StringBuilder();
        StringBuilder sbFinal = new StringBuilder();

        // A null or non-string value becomes empty, so the box is still reloaded, with an empty
        // RTF body.
        var background = e.NewValue as string ?? string.Empty;

        for (int i = 0; i < background.Length; i++)
        {
            // A "[" opens a segment only when none is open, so a nested "[" stays inside the open
            // segment, and a "]" outside a segment is kept as plain text; "a[b]c" gives segments
            // "a", "[b]" and "c".
            if (background[i] == '[' && isVariable == false)
            {
                if (varText.Length > 0)
                {
                    sbFinal.AppendFormat(BoldGreenText, varText.ToString());
                }

                isVariable = true;
                varText.Clear();
                varText.Append(background[i]);
            }
            else if (background[i] == ']' && isVariable == true)
            {
                varText.Append(background[i]);
                sbFinal.AppendFormat(BoldBoldGreenText, varText.ToString());
                isVariable = false;
                varText.Clear();
            }
            else
                varText.Append(background[i]);
        }
        // Flushes trailing plain text, or a "[" segment that never closed, using the plain-segment
        // format.
        if (varText.Length > 0)
        {
            sbFinal.AppendFormat(BoldGreenText, varText.ToString());
        }
        // \cf1 picks the first colour-table entry and \fs19 is in half-points.
        var s = @"{\rtf1\fbidis\ansi\ansicpg1252\deff0\nouicompat\deflang2057{\fonttbl{\f0\fnil\fprq2\fcharset0 Segoe UI;}{\f1\fnil\fcharset0 Microsoft Sans Serif;}}
{\colortbl ;\red102\green102\blue102;\red0\green0\blue0;\red31\green73\blue125;}
{\*\generator Riched20 10.0.22621}\viewkind4\uc1 
\pard\tx566\f0\fs19\cf1 " + sbFinal.ToString() + @"\cf2\f1\lang1033\par
}";
        // The range spans the whole document, so Load replaces all existing content.
        TextRange tr = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
        // Encoding.ASCII turns any non-ASCII character into '?' before the RTF is parsed.
        MemoryStream ms = new MemoryStream(Encoding.ASCII.GetBytes(s));
        tr.Load(ms, DataFormats.Rtf);

    }

}
