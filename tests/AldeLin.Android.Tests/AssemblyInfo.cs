// The Android host stand-in has one UI thread and one activity stack per process: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
