/*
 * Text component whose ptext setter breaks raw text into lines before conversion: it converts the
 * text, reverses word order, lets a TextGenerator lay that out with this component's settings and
 * rect, then cuts the raw text at the same line-start indices and converts the joined result into
 * text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/PersianText")]
public class PersianText : Text
{
    private string _rawText = string.Empty;
    private TextGenerator predictGen;

    public string ptext
    {
        get
        {
            return _rawText;
        }
        set
        {
            _rawText = value;
            if (predictGen == null)
                predictGen = new TextGenerator();

            string[] words = Helpers.Persian(_rawText).Split(' ');
            Array.Reverse(words);
            string revertedText = string.Join(" ", words);

            predictGen.Populate(revertedText, GetGenerationSettings(rectTransform.rect.size));

            string newString = string.Empty;

            List<UILineInfo> lines = predictGen.lines as List<UILineInfo>;
            for (int i = 0; i < lines.Count; i++)
            {
                if (i < lines.Count - 1)
                {
                    newString += _rawText.Substring(lines[i].startCharIdx, lines[i + 1].startCharIdx - lines[i].startCharIdx);
                    // A '\n' is added only where the slice does not already end in a line break,
                    // so existing breaks are not doubled.
                    if (newString.Length > 0 && newString[newString.Length - 1] != '\n' && newString[newString.Length - 1] != '\r')
                    {
                        newString += '\n';
                    }
                }
                else
                {
                    newString += _rawText.Substring(lines[i].startCharIdx);
                }
            }
            this.text = Helpers.Persian(newString);
        }
    }
}
