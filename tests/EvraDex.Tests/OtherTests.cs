/*
 * Checks two extension methods. Process.RunAsync must return a task that ends once the process
 * exits, or that faults when the executable cannot be started. PasswordDecode must return a
 * repeatable lowercase hex SHA-256 digest, with both empty text and null giving an empty string.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using EvraDex.Extensions;
using EvraDex.Models;
using Xunit;

namespace EvraDex.Tests
{
    public class OtherTests
    {
        [Fact]
        public async Task RunAsync_CompletesWhenTheProcessExits()
        {
            // The shell exits after a short sleep; running through /bin/sh needs a Unix-like
            // system.
            var process = new Process
            {
                StartInfo = new ProcessStartInfo("/bin/sh", "-c \"sleep 0.2; exit 0\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                },
            };

            Task run = process.RunAsync();

            // Racing a 10-second delay turns a hang into a failed assertion instead of a stuck
            // test run.
            Assert.Same(run, await Task.WhenAny(run, Task.Delay(10000)));
            Assert.True(process.HasExited);
        }

        [Fact]
        public async Task RunAsync_FailsWhenTheExecutableIsMissing()
        {
            var process = new Process
            {
                StartInfo = new ProcessStartInfo("/nonexistent/ffmpeg")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                },
            };

            // The start failure must not throw here; it has to arrive through the returned task.
            Task run = process.RunAsync();

            Assert.Same(run, await Task.WhenAny(run, Task.Delay(10000)));
            Assert.True(run.IsFaulted);
        }

        [Fact]
        public void PasswordDecode_IsTheSha256HexOfTheText()
        {
            Assert.Equal("ba7636373b41d9e2f21ad155e806639ad2ece9a3b7841b1c721466f4d865d212", "abc".PasswordDecode());
            Assert.Equal("abc".PasswordDecode(), "abc".PasswordDecode());
            Assert.NotEqual("abd".PasswordDecode(), "abc".PasswordDecode());
            // Empty and null inputs both give an empty string rather than a digest.
            Assert.Equal("", "".PasswordDecode());
            Assert.Equal("", ((string)null).PasswordDecode());
        }
    }
}
