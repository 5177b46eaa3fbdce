using Xunit;

// The core keeps its platform registry (MNPlatform) and session in statics: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
