/*
 * Carries one status line and its display colour to subscribers of
 * CommonMethods.SendScreenMessage. Its setters are internal to this assembly.
 */
using System;
using System.Drawing;
namespace eBuzz.Common
{
    public class ScreenMessageEventArgs : EventArgs
    {
        public string Message { get; internal set; }
        public Color TextColor { get; internal set; }

        public ScreenMessageEventArgs(string strMesage, Color oColor)
        {
            Message = strMesage;
            TextColor = oColor;
        }
    }
}
