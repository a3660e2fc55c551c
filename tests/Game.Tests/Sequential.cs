using Xunit;

// The stand-in engine (Host, Time, the scene) is one static world: tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
