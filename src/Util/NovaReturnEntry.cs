/*
 * An Entry exposing OnReturnPressed, which is raised only when code calls FireEvent.
 */
using System;
using Xamarin.Forms;

namespace MelleZo.Util
{
    public class NovaReturnEntry : Entry
    {

        public event EventHandler OnReturnPressed;

        public void FireEvent()
        {
            if (OnReturnPressed != null)
            {
                OnReturnPressed(this, new EventArgs());
            }
        }
    }
}
