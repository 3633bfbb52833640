using System;

namespace Core.TextLoad
{
    /// <summary>
    /// Loads a JSON text and deserializes it into T; the callback tells whether both worked.
    /// </summary>
    public interface ITextLoader<T>
    {
        string Text { get; }
        T Value { get; }
        void Load(Action<bool> loadCallback);
    }
}
