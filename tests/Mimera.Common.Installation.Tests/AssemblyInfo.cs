using Xunit;

// LogFile, CommandLineArgumentHandler and the registry are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
