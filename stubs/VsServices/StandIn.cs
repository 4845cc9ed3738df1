// Stand-in helper (not part of Visual Studio): shows a plain object as the Visual Studio COM interfaces it stands for.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace VsServices
{
    /// <summary>
    /// A call on the interface goes to the target's public method of the same name and parameter
    /// count (a property getter is its get_ method); a member the target lacks throws
    /// NotImplementedException. The proxy casts to each of the interfaces it was made for.
    /// </summary>
    public class StandIn : RealProxy, IRemotingTypeInfo
    {
        #region Members
        private readonly object mTarget;
        private readonly Type[] mTypes;
        #endregion

        #region Interface
        public static T Of<T>(object aTarget, params Type[] aMoreTypes)
        {
            return (T)new StandIn(aTarget, typeof(T), aMoreTypes).GetTransparentProxy();
        }

        private StandIn(object aTarget, Type aType, Type[] aMoreTypes) : base(aType)
        {
            mTarget = aTarget;
            mTypes = new[] { aType }.Concat(aMoreTypes).ToArray();
        }

        public string TypeName { get; set; }

        public bool CanCastTo(Type aType, object aObject)
        {
            return mTypes.Any(lType => aType.IsAssignableFrom(lType));
        }

        public override IMessage Invoke(IMessage aMessage)
        {
            IMethodCallMessage lCall = (IMethodCallMessage)aMessage;
            object[] lArgs = lCall.Args;
            if (lCall.MethodName == "Equals" && lArgs.Length == 1)
            {
                return new ReturnMessage(ReferenceEquals(lArgs[0], GetTransparentProxy()), null, 0, null, lCall);
            }

            MethodInfo lMethod = mTarget.GetType().GetMethods().FirstOrDefault(
                lM => lM.Name == lCall.MethodName && lM.GetParameters().Length == lArgs.Length);
            if (lMethod == null)
            {
                return new ReturnMessage(new NotImplementedException(
                    "Stand-in " + mTarget.GetType().Name + " has no " + lCall.MethodBase.DeclaringType.Name + "." + lCall.MethodName), lCall);
            }
            try
            {
                object lResult = lMethod.Invoke(mTarget, lArgs);
                return new ReturnMessage(lResult, lArgs, lArgs.Length, lCall.LogicalCallContext, lCall);
            }
            catch (TargetInvocationException lEx)
            {
                return new ReturnMessage(lEx.InnerException, lCall);
            }
        }
        #endregion
    }
}
