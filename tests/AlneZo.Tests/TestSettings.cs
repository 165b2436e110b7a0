using Xunit;

// Windows Forms under Mono runs one message loop; the tests share it one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
