using Xunit;

// The SDK stand-ins simulate one device each, shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
