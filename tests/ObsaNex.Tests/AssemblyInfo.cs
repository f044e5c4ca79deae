using Xunit;

// Global, ProjectControler and the activity stack are static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
