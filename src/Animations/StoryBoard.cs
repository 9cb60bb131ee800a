/*
 * Plays the child animations one after another, awaiting each before starting the next. Children
 * without their own target use the storyboard's target.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GarroVia.Core.Animations.Base;
using Xamarin.Forms;

namespace GarroVia.Core.Animations
{
    /// <summary>
    /// Runs its animations one after another on its target.
    /// </summary>
    [ContentProperty(nameof(Animations))]
    public class StoryBoard : AnimationBase
    {
        public List<AnimationBase> Animations { get; } = new List<AnimationBase>();

        protected override async Task BeginAnimation()
        {
            foreach (var animation in Animations)
            {
                // A child with no Target takes the storyboard's target and keeps it, so later runs
                // reuse that target even if the storyboard's own target has changed.
                animation.Target = animation.Target ?? Target;
                await animation.Begin();
            }
        }
    }
}
