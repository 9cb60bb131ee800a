/*
 * Connects a view event, looked up by name through reflection, to an ICommand. Attaching finds the
 * event, builds a delegate of the event's own handler type that points at OnEvent, and subscribes
 * it. Detaching removes that same delegate. The behavior copies the view's BindingContext and
 * follows its changes, so bindings on Command and CommandParameter resolve against the view's
 * data.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace GarroVia.Core.Behaviors
{
    /// <summary>
    /// Runs Command when the named event of the view fires, with the event's arguments passed
    /// through EventArgsConverter.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));
        public static readonly BindableProperty EventArgsConverterProperty = BindableProperty.Create(nameof(EventArgsConverter), typeof(IValueConverter), typeof(EventToCommandBehavior));

        /// <summary>
        /// Kept so the behavior can reread the view's BindingContext when it changes and can
        /// unsubscribe the same delegate on detach.
        /// </summary>
        private View _view;
        private EventInfo _eventInfo;
        private Delegate _handler;

        public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public IValueConverter EventArgsConverter { get => (IValueConverter)GetValue(EventArgsConverterProperty); set => SetValue(EventArgsConverterProperty, value); }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            _view = bindable;
            // Copied here so bindings declared on the behavior resolve against the view's data;
            // OnViewBindingContextChanged keeps the copy current.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnViewBindingContextChanged;

            // EventName must be set before attaching. An unknown name makes attachment fail with
            // ArgumentException.
            _eventInfo = bindable.GetType().GetRuntimeEvent(EventName) ?? throw new ArgumentException($"No event {EventName} on {bindable.GetType().Name}");
            var method = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            // OnEvent takes (object, object), so it can be bound to any handler type whose
            // arguments are reference types.
            _handler = method.CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // The null-conditional covers a detach that happens without a completed attach.
            _eventInfo?.RemoveEventHandler(bindable, _handler);
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            _view = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnViewBindingContextChanged(object sender, EventArgs e) => BindingContext = _view.BindingContext;

        private void OnEvent(object sender, object eventArgs)
        {
            // The parameter is chosen in order: an explicit CommandParameter, then the converter's
            // result, then the raw event args. For example, with ItemTappedEventArgsConverter and
            // no CommandParameter, the command gets the tapped item. A converter that returns null
            // falls back to the args.
            var parameter = CommandParameter ?? EventArgsConverter?.Convert(eventArgs, typeof(object), null, null) ?? eventArgs;
            if (Command != null && Command.CanExecute(parameter))
                Command.Execute(parameter);
        }
    }
}
