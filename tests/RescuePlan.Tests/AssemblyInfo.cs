using Xunit;

// The tests share the registry and the USER32.DLL stand-in's foreground window.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
