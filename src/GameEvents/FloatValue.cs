using System;

namespace GameEvents
{
    // Event data of EventManager.updateInterface… : a bar's fill share (0..1).
    public class FloatValue : EventArgs
    {
        public float val;
    }
}
