using Xunit;

// The managers are singletons with one callback each, and the device stand-in is one device.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
