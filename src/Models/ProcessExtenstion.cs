using System;
using System.Diagnostics;
using System.Threading.Tasks;
using log4net;
using System.Windows;

namespace EvraDex.Models
{
    public static class ProcessExtenstion
    {
        static ILog logger = LogManager.GetLogger("ProcessExtenstion");
        /// <summary>
        /// The task completes when the process exits. When the process cannot be started, or the
        /// output and error streams are not redirected, the exception is logged and faults the
        /// task.
        /// </summary>
        public static Task RunAsync(this Process process)
        {
            var tcs = new TaskCompletionSource<object>();
            try
            {
                process.EnableRaisingEvents = true;
                // Handlers are attached before Start so an early exit or early output is not
                // missed.
                process.Exited += (s, e) => tcs.TrySetResult(null);
                // At the end of each stream a final event arrives with null Data, and it is logged
                // as well.
                process.OutputDataReceived += (sender, args) => logger.Info(args.Data);
                process.ErrorDataReceived += (sender, args) => logger.Error(args.Data);

                if (!process.Start())
                {
                    tcs.SetException(new Exception("Failed to start process."));                    
                }

                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }
            catch (Exception ex) 
            {
                logger.Error(ex.Message);
                tcs.TrySetException(ex);
            }
            return tcs.Task;
        }
    }
}
