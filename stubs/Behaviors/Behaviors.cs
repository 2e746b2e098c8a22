// Stand-in for the Behaviors library (not served): only the members the pages use. When the element
// raises the named event, each action runs; the behaviour and its actions take the element's
// binding context, so their bindings resolve against the page's view model.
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
        VisualElement element;
        Delegate handler;

        public string EventName { get; set; }

        public List<InvokeCommandAction> Actions { get; } = new List<InvokeCommandAction>();

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            element = bindable;
            var eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, GetType().GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)));
            eventInfo.AddEventHandler(bindable, handler);
            bindable.BindingContextChanged += OnBindingContextChanged;
            OnBindingContextChanged(bindable, EventArgs.Empty);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            bindable.GetType().GetRuntimeEvent(EventName).RemoveEventHandler(bindable, handler);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            base.OnDetachingFrom(bindable);
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = element.BindingContext;
            foreach (var action in Actions)
            {
                action.BindingContext = element.BindingContext;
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
