using Xunit;

namespace BriroZa.Tests
{
    /// <summary>
    /// The tests that talk to the program: its MainWindow runs once in this process, with its
    /// message windows and its server on the configured port, and the tests run one at a time.
    /// </summary>
    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<MainWindow>
    {
    }
}
