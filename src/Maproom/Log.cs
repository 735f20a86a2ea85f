/*
 * Sets up log4net in code when Setup is called. A pattern layout feeds a file appender that rolls
 * by size, and that appender and an in-memory appender are both added to the root logger at Info
 * level. Loggers get neither appender until Setup runs.
 */
using System.IO;
using log4net.Appender;
using log4net.Layout;
using log4net;
using log4net.Repository.Hierarchy;

namespace SyviMex.Maproom
{
    public class Log
    {
        public void Setup()
        {
            // Programmatically configure log4net
            // Create a new pattern layout
            // and assign it to to a 
            // new file appender
            Hierarchy hierarchy = (Hierarchy)log4net.LogManager.GetRepository();

            //create a layout.  
            PatternLayout layout = new PatternLayout();

            layout.ConversionPattern = "%date [%thread] %-5level %logger - %message%newline";

            // The layout must be activated after its pattern is set, before the appender uses it.
            layout.ActivateOptions();

            RollingFileAppender roller = new RollingFileAppender();
            // Each run truncates the log file instead of adding to it.
            roller.AppendToFile = false;
            // A relative path, resolved against the process's current directory.
            roller.File = @"Logs\MaproomLog.txt";
            roller.Layout = layout;
            roller.MaxSizeRollBackups = 5;
            roller.MaximumFileSize = "1GB";
            // Once the file reaches 1GB it rolls over, and up to 5 numbered backups are kept.
            roller.RollingStyle = RollingFileAppender.RollingMode.Size;
            roller.StaticLogFileName = true;
            roller.ActivateOptions();
            hierarchy.Root.AddAppender(roller);

            MemoryAppender memory = new MemoryAppender();
            memory.ActivateOptions();
            hierarchy.Root.AddAppender(memory);

            hierarchy.Root.Level = log4net.Core.Level.Info;
            hierarchy.Configured = true;
            }
    }
}
