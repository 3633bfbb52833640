using System;
using System.Collections.Generic;

namespace Comics.Data
{
    /// <summary>
    /// A comic: its slides in the order they are shown (shipped as JSON under Resources/Comics).
    /// </summary>
    [Serializable]
    public class ComicsData
    {
        public List<ComicsSlideData> Slides = new List<ComicsSlideData>();

        /// <summary>True once the slide id is past the last slide.</summary>
        public bool IsComplete(int slideID)
        {
            return slideID >= Slides.Count;
        }

        public ComicsSlideData GetSlide(int slideID)
        {
            return Slides[slideID];
        }
    }
}
