/*
 * Builds the application's three NLog loggers in code when the class is created and exposes them
 * as Logger, SystemLogger and NetDiagnosticLogger. The user and system loggers share one private
 * LogFactory with one rule each, and the network logger has its own factory. Each logger writes
 * every level from Trace up to a file named after the creation day, under logs, Systemlog or
 * NetDiagnosticLog. The class is exported to MEF both as itself and as ILogManager.
 */
using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.ComponentModel.Composition;
using TeltaDex.Managers.Interfaces;

namespace TeltaDex.Managers
{
    [Export]
    [Export(typeof(ILogManager))]
    public class LogManager : ILogManager
    {
        public LogManager()
        {
            CreateLog();
        }
        internal void CreateLog()
        {
            LogFactory logFactory = new LogFactory();
            // The date is formatted once here, so a process running past midnight keeps writing to
            // the starting day's file.
            var fileTarget = new FileTarget("user_log")
            {
                FileName = "logs/" + DateTime.Now.ToString("yyyy-MM-dd") + ".log"
            };
            var systemFileTarget = new FileTarget("system_log")
            {
                FileName = "Systemlog/" + DateTime.Now.ToString("yyyy-MM-dd") + ".log"
            };

            var netLogTarget = new FileTarget("net_log")
            {
                FileName = "NetDiagnosticLog/" + DateTime.Now.ToString("yyyy-MM-dd") + ".log"
            };
            var config = NLog.LogManager.Configuration;
            var nlogconfig = new LoggingConfiguration();
            nlogconfig.AddTarget("user_log", fileTarget);
            LoggingRule userRule = new LoggingRule("user_log", LogLevel.Trace, fileTarget);
            nlogconfig.AddTarget("system_log", systemFileTarget);
            LoggingRule systemRule = new LoggingRule("system_log", LogLevel.Trace, systemFileTarget);
            nlogconfig.LoggingRules.Add(userRule);
            nlogconfig.LoggingRules.Add(systemRule);
            logFactory.Configuration = nlogconfig;


            //net_log
            LogFactory netLogFactory = new LogFactory();
            var netLogConfig = new LoggingConfiguration();
            netLogConfig.AddTarget("net_log", netLogTarget);
            // This catch-all rule lives in a separate factory, so it cannot send user or system
            // messages to the network file.
            LoggingRule netRule = new LoggingRule("*", LogLevel.Trace, netLogTarget);
            netLogConfig.LoggingRules.Add(netRule);
            netLogFactory.Configuration = netLogConfig;

            this.Logger = logFactory.GetLogger("user_log");
            this.SystemLogger = logFactory.GetLogger("system_log");
            this.NetDiagnosticLogger = netLogFactory.GetLogger("net_log");
        }
        public NLog.ILogger Logger { get; set; }
        public NLog.ILogger SystemLogger { get; set; }
        public NLog.ILogger NetDiagnosticLogger { get; set; }
    }

}
