// WinForms under Mono crashes when forms are created in parallel.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
