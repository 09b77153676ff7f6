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
            var fileTarget = new FileTarget("user_log")
            {
                FileName = "logs/" + DateTime.Now.ToString("yyyy-MM-dd") + ".log"
            };
            var systemFileTarget = new FileTarget("system_log")
            {
                FileName = "Systemlog/" + DateTime.Now.ToString("yyyy-MM-dd") + ".log"
            };

            var netLogtarget = new FileTarget("net_log")
            {
                FileName = "NetDiagnosticLog/" + DateTime.Now.ToString("yyyy-MM-dd") + ".log"
            };
            var config = NLog.LogManager.Configuration;
            var nlogconfig = new LoggingConfiguration();
            nlogconfig.AddTarget("user_log", fileTarget);
            LoggingRule rule1 = new LoggingRule("user_log", LogLevel.Trace, fileTarget);
            nlogconfig.AddTarget("system_log", systemFileTarget);
            LoggingRule rule2 = new LoggingRule("system_log", LogLevel.Trace, systemFileTarget);
            nlogconfig.LoggingRules.Add(rule1);
            nlogconfig.LoggingRules.Add(rule2);
            logFactory.Configuration = nlogconfig;


            //net_log
            LogFactory netLogFactory = new LogFactory();
            var netLogConfig = new LoggingConfiguration();
            netLogConfig.AddTarget("net_log", netLogtarget);
            LoggingRule rule3 = new LoggingRule("*", LogLevel.Trace, netLogtarget);
            netLogConfig.LoggingRules.Add(rule3);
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
