// Stand-in for Unity's Text and TextGenerator: a label's string, font and best-fit settings; best fit uses the largest size.
using System;

namespace UnityEngine
{
    public sealed class TextGenerator
    {
        public int fontSizeUsedForBestFit { get; internal set; }
    }
}

namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        string m_Text = "";
        [NonSerialized] TextGenerator m_Generator;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public Font font { get; set; }
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMaxSize { get; set; } = 40;
        public TextGenerator cachedTextGenerator
        {
            get
            {
                m_Generator ??= new TextGenerator();
                m_Generator.fontSizeUsedForBestFit = resizeTextMaxSize;
                return m_Generator;
            }
        }
    }
}
