using Xunit;

// The gateway link and its list of open devices are static, shared by every device: tests that
// open devices run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
