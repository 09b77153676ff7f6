/*
 * Logs method entry, return value, exception messages and completion through an NLog logger, woven
 * into methods marked with this attribute. The logger is resolved from the container's ILogManager
 * in the constructor, so the container must be set up before the first instance, or the static
 * Instance, is created. The Around advice runs the target itself, logs any exception's message,
 * and rethrows it unchanged.
 */
using AspectInjector.Broker;
using NLog;
using System;
using TeltaDex.Managers.Interfaces;
using Caliburn.Micro;

namespace TeltaDex.AOP.Attributes
{
    [Aspect(Scope.PerInstance)]
    [Injection(typeof(LogAttribute))]
    public class LogAttribute : Attribute
    {
        public string Message { get; set; }
        public ILogger Logger { get; set; }
        /// <summary>
        /// Created when the type initializes, so it also resolves the logger from the container at
        /// that moment.
        /// </summary>
        public static readonly LogAttribute Instance = new LogAttribute();

        public LogAttribute()
        {
            Logger = IoC.Get<ILogManager>().Logger;
        }

        [Advice(Kind.Before, Targets = Target.Method)]  //记录进入方法的信息
        public void LogMethodCall([Argument(Source.Name)] string methodName, [Argument(Source.Triggers)] Attribute[] attributes)
        {
            Logger.Info($"Method '{methodName}' called.");
        }

        [Advice(Kind.After, Targets = Target.Method)]
        public void LogMethodReturn([Argument(Source.Name)] string methodName, [Argument(Source.ReturnValue)] object returnValue)
        {
            Logger.Info($"Method '{methodName}' returned {returnValue}.");
        }

        /// <summary>
        /// An exception's message is logged and the exception goes on to the caller.
        /// </summary>
        [Advice(Kind.Around, Targets = Target.Method)]  //用于记录方法的返回值或捕获异常信息
        public object CatchException([Argument(Source.Target)] Func<object[], object> target, [Argument(Source.Name)] string methodName, [Argument(Source.Arguments)] object[] args)
        {
            object result = null;

            try
            {
                // Runs the original method body with the caller's arguments; its return value
                // becomes this advice's result.
                result = target(args);   // 调用目标方法
            }
            catch (Exception ex)
            {
                Logger.Info($"Exception caught in method '{methodName}': {ex.Message}");   // 记录异常信息
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }

            return result;  // 返回目标方法的结果
        }

        [Advice(Kind.After, Targets = Target.Method)]
        public void LogMethodFinally([Argument(Source.Name)] string methodName)
        {
            Logger.Info($"Method '{methodName}' completed.");
        }
    }
}
