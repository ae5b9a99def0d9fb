using Xunit;

// Windows Forms under Mono wants one thing at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
