// Stand-in for a debugger such as Visual Studio's, which can't be had here: starts a program under Mono's
// soft debugger, so that Debugger.IsAttached is true in it, lets it run until it ends and prints its debug
// output (Debug.WriteLine arrives as a UserLogEvent). Usage: mono Debugger.exe Program.exe [arguments]
using System;
using Mono.Debugger.Soft;

namespace Debugger
{
    static class Program
    {
        static void Main(string[] args)
        {
            VirtualMachine vm = VirtualMachineManager.Launch(args);
            vm.EnableEvents(EventType.UserLog);
            while (true)
            {
                foreach (Event e in vm.GetNextEventSet().Events)
                {
                    if (e is UserLogEvent)
                        Console.WriteLine("[debug] " + ((UserLogEvent)e).Message.TrimEnd());
                    else if (e is VMDeathEvent || e is VMDisconnectEvent)
                        return;
                }
                vm.Resume();
            }
        }
    }
}
