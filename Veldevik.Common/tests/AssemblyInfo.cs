using Xunit;

// The tests share WinForms state and the static DisplayScaling factor.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
