using Xunit;

// The engine stand-in's world is global, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
