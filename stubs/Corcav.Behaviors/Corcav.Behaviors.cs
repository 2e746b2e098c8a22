// Stand-in for the Corcav.Behaviors library (not served): only the members MainPage uses. The
// Interaction.Behaviors attached property attaches each EventToCommand to its element; when the
// element raises the named event, the command bound on the element's binding context runs, with
// the event's args as parameter when PassEventArgument is set.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Corcav.Behaviors
{
    public static class Interaction
    {
        public static readonly BindableProperty BehaviorsProperty = BindableProperty.CreateAttached("Behaviors", typeof(BehaviorCollection), typeof(Interaction), null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                foreach (var behavior in (BehaviorCollection)newValue)
                {
                    behavior.AttachTo(bindable);
                }
            });

        public static BehaviorCollection GetBehaviors(BindableObject bindable) => (BehaviorCollection)bindable.GetValue(BehaviorsProperty);

        public static void SetBehaviors(BindableObject bindable, BehaviorCollection value) => bindable.SetValue(BehaviorsProperty, value);
    }

    public class BehaviorCollection : List<EventToCommand>
    {
    }

    public class EventToCommand : BindableObject
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommand));

        public string EventName { get; set; }

        public bool PassEventArgument { get; set; }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        internal void AttachTo(BindableObject element)
        {
            var eventInfo = element.GetType().GetRuntimeEvent(EventName);
            eventInfo.AddEventHandler(element, Delegate.CreateDelegate(eventInfo.EventHandlerType, this, GetType().GetTypeInfo().GetDeclaredMethod(nameof(OnEvent))));
            BindingContext = element.BindingContext;
            element.BindingContextChanged += (sender, e) => BindingContext = element.BindingContext;
        }

        void OnEvent(object sender, object e)
        {
            var parameter = PassEventArgument ? e : null;
            if (Command?.CanExecute(parameter) == true)
            {
                Command.Execute(parameter);
            }
        }
    }
}
