/*
 * Runs the built program as a child process against the simulated board and checks what it prints.
 * Run sets the board's presence through an environment variable, collects standard output and
 * standard error, and each test asserts on both.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace USBTest_CSharp.Tests
{
    public class ProgramTests
    {
        // Runs the built program as its user would, with standard input redirected so that
        // Console.ReadKey throws and the program ends through its own catch and finally.
        private static (string Out, string Err) Run(bool unplugged)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "USBTest_CSharp.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Setting "0" rather than leaving it unset keeps an inherited value of "1" from
            // unplugging the board in the plugged-in test.
            start.Environment["USB_BOARD_UNPLUGGED"] = unplugged ? "1" : "0";
            using (var process = Process.Start(start))
            {
                // Reading standard error asynchronously while standard output is read keeps either
                // pipe from filling and stalling the child.
                var err = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (output, err.Result);
            }
        }

        [Fact]
        public void DrivesTheBoardAndGetsItsMessageBack()
        {
            var (output, err) = Run(unplugged: false);

            Assert.Contains("Whole USB device...", output);
            // Exact equality checks that the LED goes on, then off, and that nothing else reaches
            // standard error.
            Assert.Equal("board: LED on" + Environment.NewLine + "board: LED off" + Environment.NewLine, err);
            // "Tester C#" has 9 characters, and the terminating NULL makes it 10 bytes.
            Assert.Contains("Wrote 10 bytes (9 chars and NULL) with DATA IN: Tester C#", output);
            Assert.Contains("Got 10 bytes (9 chars and NULL) with DATA OUT: Tester C#", output);
            Assert.Contains("Taste drucken", output);
        }

        [Fact]
        public void ReportsAMissingBoard()
        {
            var (output, err) = Run(unplugged: true);

            Assert.Contains("Device Not Found.", output);
            // Empty standard error shows that no LED request reached the board.
            Assert.Equal("", err);
        }
    }
}
