/*
 * Base for animations: Begin runs the subclass's BeginAnimation only when Target is set, and
 * otherwise returns an already completed task.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GarroVia.Core.Animations.Base
{
    public abstract class AnimationBase : BindableObject
    {
        public VisualElement Target { get; set; }

        public uint Duration { get; set; } = 1000;

        public Task Begin() => Target == null ? Task.FromResult(false) : BeginAnimation();

        protected abstract Task BeginAnimation();
    }
}
