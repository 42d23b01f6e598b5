// A stand-in for Prism's EventToCommandBehavior, written for this project: runs Command when
// the named event of the element it is attached to is raised. The element's BindingContext is
// passed on to the behavior, so the Command binding resolves against the page's view model.
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Prism.Behaviors
{
    public class EventToCommandBehavior : Behavior<VisualElement>
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        private static readonly MethodInfo s_onEventRaised =
            typeof(EventToCommandBehavior).GetMethod(nameof(OnEventRaised), BindingFlags.NonPublic | BindingFlags.Instance);

        private VisualElement _associatedObject;
        private EventInfo _event;
        private Delegate _handler;

        // The name of the element's event that runs the command.
        public string EventName { get; set; }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        // When set, the command's parameter; otherwise the value at EventArgsParameterPath.
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        // A property path into the event's arguments (e.g. "SelectedItem") whose value is the
        // command's parameter; when empty, the arguments themselves are.
        public string EventArgsParameterPath { get; set; }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            _associatedObject = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnElementBindingContextChanged;

            _event = bindable.GetType().GetRuntimeEvent(EventName);
            if (_event == null)
            {
                throw new ArgumentException($"{bindable.GetType().Name} has no event named '{EventName}'.");
            }
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, s_onEventRaised);
            _event.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            _event.RemoveEventHandler(bindable, _handler);
            bindable.BindingContextChanged -= OnElementBindingContextChanged;
            BindingContext = null;
            _associatedObject = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnElementBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = _associatedObject.BindingContext;
        }

        private void OnEventRaised(object sender, EventArgs e)
        {
            var parameter = CommandParameter;
            if (parameter == null)
            {
                parameter = e;
                if (!string.IsNullOrEmpty(EventArgsParameterPath))
                {
                    foreach (var name in EventArgsParameterPath.Split('.'))
                    {
                        parameter = parameter?.GetType().GetRuntimeProperty(name).GetValue(parameter);
                    }
                }
            }
            var command = Command;
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
