/*
 * Invokes an event delegate with the sender and arguments only when it has subscribers, so callers
 * need no null check. The last overload calls the argument callback only then, so the arguments
 * are not built when nobody listens.
 */
using System;

namespace AppFirmaCYLARIA.ViewModel {
    internal static class SafeRaise {
        public delegate T GetEventArgs<T>() where T : EventArgs;

        public static void Raise(EventHandler eventToRaise, object sender) {
            if (eventToRaise != null) eventToRaise(sender, EventArgs.Empty);
        }
        public static void Raise(EventHandler<EventArgs> eventToRaise, object sender) {
            Raise(eventToRaise, sender, EventArgs.Empty);
        }
        public static void Raise<T>(EventHandler<T> eventToRaise, object sender, T args)
            where T : EventArgs {
            if (eventToRaise != null) eventToRaise(sender, args);
        }
        public static void Raise<T>(EventHandler<T> eventToRaise, object sender, GetEventArgs<T> getEventArgs)
            where T : EventArgs {
            if (eventToRaise != null) eventToRaise(sender, getEventArgs());
        }
    }
}
