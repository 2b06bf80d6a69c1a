/*
 * Asks the bootstrapped container for an IGreeter array and prints the runtime type name of each
 * element it returns; Hello, Hi and Hey implement IGreeter.
 */
using System;
using RenmeVio.Infrastructure.EntLib.Unity;

namespace Example
{
    public interface IGreeter { }
    public class Hello : IGreeter { }
    public class Hi : IGreeter { }
    public class Hey : IGreeter { }

    static class Program
    {
        static void Main()
        {
            var greeters = (IGreeter[])UnityBootstrapper.Bootstrap().Resolve(typeof(IGreeter[]), null);
            foreach (var greeter in greeters) Console.WriteLine("Resolved " + greeter.GetType().Name);
        }
    }
}
