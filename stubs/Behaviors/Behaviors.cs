// Stand-in for the Behaviors library (not served): only the members the pages use. When the element
// raises the named event, each action runs; the actions take the element's binding context, so
// their bindings resolve against the page's view model.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Behaviors
{
    [ContentProperty(nameof(Actions))]
    public class EventHandlerBehavior : Behavior<VisualElement>
    {
        public string EventName { get; set; }

        public List<InvokeCommandAction> Actions { get; } = new List<InvokeCommandAction>();

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            var eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            eventInfo.AddEventHandler(bindable, Delegate.CreateDelegate(eventInfo.EventHandlerType, this, GetType().GetTypeInfo().GetDeclaredMethod(nameof(OnEvent))));
            bindable.BindingContextChanged += OnBindingContextChanged;
            OnBindingContextChanged(bindable, EventArgs.Empty);
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            foreach (var action in Actions)
            {
                action.BindingContext = ((BindableObject)sender).BindingContext;
            }
        }

        void OnEvent(object sender, object e)
        {
            foreach (var action in Actions)
            {
                action.Execute(e);
            }
        }
    }

    public class InvokeCommandAction : BindableObject
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(InvokeCommandAction));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        internal void Execute(object parameter)
        {
            if (Command?.CanExecute(parameter) == true)
            {
                Command.Execute(parameter);
            }
        }
    }
}
