using Xunit;

// The eBuzz lists, queues and settings are static and shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
