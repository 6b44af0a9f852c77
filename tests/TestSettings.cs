using Xunit;

// The tests start programs, windows and servers that share the registry, folders and ports.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
