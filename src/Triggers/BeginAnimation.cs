/*
 * Trigger action that awaits the assigned Animation's Begin when the trigger fires, and does
 * nothing when Animation is null.
 */
using System;
using GarroVia.Core.Animations.Base;
using Xamarin.Forms;

namespace GarroVia.Core.Triggers
{
    public class BeginAnimation : TriggerAction<VisualElement>
    {

        public AnimationBase Animation { get; set; }

        protected async override void Invoke(VisualElement sender)
        {
            if (Animation != null)
            {
                await Animation.Begin();
            }
        }
    }
}
