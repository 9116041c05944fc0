/*
 * Hooks an event of the attached element, named by a string, and runs Command with
 * CommandParameter whenever that event fires. The event is looked up by reflection once, in
 * OnAttached, so EventName must be set before the behavior is attached; changing it later has no
 * effect. Command and CommandParameter are dependency properties that are read on every raise, so
 * they can be bound or replaced after attaching.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace LayUI.Wpf.ExtendSb
{
    public class EventToCommandBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// The exact delegate instance added in OnAttached is kept, because RemoveEventHandler
        /// needs that same instance to unhook.
        /// </summary>
        private Delegate _eventHandler;

        public string EventName { get; set; } // 指定触发的事件名称，例如 "MouseEnter"

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(EventToCommandBehavior));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(EventToCommandBehavior));

        protected override void OnAttached()
        {
            base.OnAttached();

            // An empty name leaves the behavior inert, and OnDetaching then also returns early.
            if (string.IsNullOrEmpty(EventName))
                return;

            // 获取指定的事件
            EventInfo eventInfo = AssociatedObject.GetType().GetEvent(EventName);
            // A misspelled or missing event name fails at attach time rather than silently doing
            // nothing.
            if (eventInfo == null)
                throw new ArgumentException($"事件 {EventName} 未在类型 {AssociatedObject.GetType().FullName} 中找到");

            // 创建一个事件处理器
            MethodInfo handlerMethodInfo = typeof(EventToCommandBehavior).GetMethod("HandleEvent", BindingFlags.NonPublic | BindingFlags.Instance);
            // The event's handler type must accept (object, EventArgs) parameters. For example,
            // MouseButtonEventHandler binds to HandleEvent because its arguments derive from
            // EventArgs.
            _eventHandler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, handlerMethodInfo);

            // 将事件处理器添加到事件中
            eventInfo.AddEventHandler(AssociatedObject, _eventHandler);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            if (string.IsNullOrEmpty(EventName) || _eventHandler == null)
                return;

            // 移除事件处理器
            EventInfo eventInfo = AssociatedObject.GetType().GetEvent(EventName);
            if (eventInfo != null)
            {
                eventInfo.RemoveEventHandler(AssociatedObject, _eventHandler);
            }

            _eventHandler = null;
        }

        // 处理事件并执行命令
        private void HandleEvent(object sender, EventArgs e)
        {
            // CanExecute is checked on each raise, so a command that is disabled at that moment is
            // skipped, and a null command is ignored.
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }
    }
}
