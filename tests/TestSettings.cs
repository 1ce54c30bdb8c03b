// GDI+ under Mono (libgdiplus) is not safe for parallel use, so the test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
