/*
 * Turns a reflected method into an IInvokableMethod callable with an instance and an object array.
 * For methods with zero to three parameters, a generic helper closed at runtime over the declaring
 * type and parameter types builds an open-instance delegate. A lambda around it casts the object
 * arguments, and a FuncNParameter class adapts it to Invoke. Methods with more parameters fall
 * back to MethodInfo.Invoke. InvokeableMethodCreator chooses between these by parameter count.
 */
using System;
using System.Reflection;


namespace Branelor.ProcessCommunication.Utils
{
    internal class OpenDelegateCreator
    {
        public static Action<object> Create0ParameterDelegate(MethodInfo method)
        {
            // Returns null on a count mismatch. InvokeableMethodCreator only calls the matching
            // variant, so this does not arise there.
            if (method.GetParameters().Length != 0)
            {
                return null;
            }
            // The helper is generic in the target type, so it is closed with MakeGenericMethod at
            // runtime and invoked to produce the delegate. A value-type declaring type violates
            // the class constraint and makes MakeGenericMethod throw.
            var target = typeof(OpenDelegateCreator).GetMethod(nameof(Helper0Parameter), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(method.DeclaringType);
            return (Action<object>)target.Invoke(null, new object[] { method });
        }

        static Action<object> Helper0Parameter<TTarget>(MethodInfo method) where TTarget : class
        {
            // Binding an instance method to Action<TTarget> makes the instance the delegate's
            // first argument, so one delegate serves every target object.
            var func = (Action<TTarget>)Delegate.CreateDelegate(typeof(Action<TTarget>), method);
            // An object that is not a TTarget throws InvalidCastException when the delegate is
            // called, not when it is built.
            return target => func((TTarget)target);
        }

        public static Action<object, object> Create1ParameterDelegate(MethodInfo method)
        {
            if (method.GetParameters().Length != 1)
            {
                return null;
            }
            var target = typeof(OpenDelegateCreator).GetMethod(nameof(Helper1Parameter), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(method.DeclaringType, method.GetParameters()[0].ParameterType);
            return (Action<object, object>)target.Invoke(null, new object[] { method });
        }

        static Action<object, object> Helper1Parameter<TTarget, TParam>(MethodInfo method) where TTarget : class
        {
            var func = (Action<TTarget, TParam>)Delegate.CreateDelegate(typeof(Action<TTarget, TParam>), method);
            // For a value-type TParam the cast unboxes, so the boxed type must match exactly. A
            // boxed long passed for an int parameter, or a null, throws.
            return (target, param) => func((TTarget)target, (TParam)param);
        }

        public static Action<object, object, object> Create2ParameterDelegate(MethodInfo method)
        {
            if (method.GetParameters().Length != 2)
            {
                return null;
            }
            var target = typeof(OpenDelegateCreator).GetMethod(nameof(Helper2Parameter), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(method.DeclaringType, method.GetParameters()[0].ParameterType, method.GetParameters()[1].ParameterType);
            return (Action<object, object, object>)target.Invoke(null, new object[] { method });
        }

        static Action<object, object, object> Helper2Parameter<TTarget, TParam1, TParam2>(MethodInfo method) where TTarget : class
        {
            var func = (Action<TTarget, TParam1, TParam2>)Delegate.CreateDelegate(typeof(Action<TTarget, TParam1, TParam2>), method);
            return (target, param1, param2) => func((TTarget)target, (TParam1)param1, (TParam2)param2);
        }

        public static Action<object, object, object, object> Create3ParameterDelegate(MethodInfo method)
        {
            if (method.GetParameters().Length != 3)
            {
                return null;
            }
            var target = typeof(OpenDelegateCreator).GetMethod(nameof(Helper3Parameter), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(method.DeclaringType, method.GetParameters()[0].ParameterType, method.GetParameters()[1].ParameterType, method.GetParameters()[2].ParameterType);
            return (Action<object, object, object, object>)target.Invoke(null, new object[] { method });
        }

        static Action<object, object, object, object> Helper3Parameter<TTarget, TParam1, TParam2, TParam3>(MethodInfo method) where TTarget : class
        {
            var func = (Action<TTarget, TParam1, TParam2, TParam3>)Delegate.CreateDelegate(typeof(Action<TTarget, TParam1, TParam2, TParam3>), method);
            return (target, param1, param2, param3) => func((TTarget)target, (TParam1)param1, (TParam2)param2, (TParam3)param3);
        }
    }

    internal class Func0Parameter : IInvokableMethod
    {
        private readonly Action<object> action;

        public Func0Parameter(Action<object> action)
        {
            this.action = action;
        }

        public void Invoke(object obj, object[] parameter)
        {
            // The parameter array is ignored and may be null.
            action.Invoke(obj);
        }
    }

    internal class Func1Parameter : IInvokableMethod
    {
        private readonly Action<object, object> action;

        public Func1Parameter(Action<object, object> action)
        {
            this.action = action;
        }

        public void Invoke(object obj, object[] parameter)
        {
            // The array needs at least one element; any extra elements are ignored. The same holds
            // for the two- and three-parameter wrappers with their own counts.
            action.Invoke(obj, parameter[0]);
        }
    }

    internal class Func2Parameter : IInvokableMethod
    {
        private readonly Action<object, object, object> action;

        public Func2Parameter(Action<object, object, object> action)
        {
            this.action = action;
        }

        public void Invoke(object obj, object[] parameter)
        {
            action.Invoke(obj, parameter[0], parameter[1]);
        }
    }

    internal class Func3Parameter : IInvokableMethod
    {
        private readonly Action<object, object, object, object> action;

        public Func3Parameter(Action<object, object, object, object> action)
        {
            this.action = action;
        }

        public void Invoke(object obj, object[] parameter)
        {
            action.Invoke(obj, parameter[0], parameter[1], parameter[2]);
        }
    }

    internal class MethodInfoWrapper : IInvokableMethod
    {
        private readonly MethodInfo methodInfo;

        public MethodInfoWrapper(MethodInfo methodInfo)
        {
            this.methodInfo = methodInfo;
        }

        public void Invoke(object obj, object[] parameter)
        {
            // Unlike the delegate wrappers, MethodInfo.Invoke wraps exceptions thrown by the
            // target in TargetInvocationException.
            methodInfo.Invoke(obj, parameter);
        }
    }

    internal static class InvokeableMethodCreator
    {
        public static IInvokableMethod Create(MethodInfo method)
        {
            // For example, a two-parameter method gets Func2Parameter, while a four-parameter
            // method gets MethodInfoWrapper.
            switch (method.GetParameters().Length)
            {
                case 0:
                    return new Func0Parameter(OpenDelegateCreator.Create0ParameterDelegate(method));
                case 1:
                    return new Func1Parameter(OpenDelegateCreator.Create1ParameterDelegate(method));
                case 2:
                    return new Func2Parameter(OpenDelegateCreator.Create2ParameterDelegate(method));
                case 3:
                    return new Func3Parameter(OpenDelegateCreator.Create3ParameterDelegate(method));
                default:
                    return new MethodInfoWrapper(method);
            }
        }
    }
}
