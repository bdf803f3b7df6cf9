// The tests share one configuration file, HttpContext.Current and the hosts on loopback.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
