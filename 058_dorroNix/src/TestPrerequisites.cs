using System;

namespace dorroNix
{
    /// <summary>
    /// Simple test for the PrerequisitesChecker class.
    /// Can be called from a console app or unit test.
    /// </summary>
    public static class TestPrerequisites
    {
        /// <summary>
        /// Writes to the console only, so output is visible only when the process has a console
        /// attached.
        /// </summary>
        public static void RunTest()
        {
            Console.WriteLine("=== Testing PrerequisitesChecker ===\n");

            // Run all checks
            var result = PrerequisitesChecker.CheckAll();

            // Display formatted output
            var formattedOutput = PrerequisitesChecker.FormatResults(result);
            Console.WriteLine(formattedOutput);

            // Display summary
            Console.WriteLine($"\nAll Passed: {result.AllPassed}");
            // Assumes FailedResults is a collection with Count, not a lazily computed sequence.
            Console.WriteLine($"Failed Count: {result.FailedResults.Count}");

            Console.WriteLine("\n=== Test Complete ===");
        }
    }
}
