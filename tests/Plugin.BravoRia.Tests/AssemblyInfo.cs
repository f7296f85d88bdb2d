using Xunit;

// The connection's read loop, its events and the gateway link are static, shared by every
// connection: tests that open devices run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
