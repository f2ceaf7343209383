using System;
using ObreFen.Common;
using ObreFen.Service;

namespace ObreFen.Tests.Service
{
    /// <summary>
    /// The one ObreFenService of the test run, created as App.xaml.cs creates it (its server binds the
    /// configured loopback ports once). Tests that use it join the "Database" collection.
    /// </summary>
    public static class ServiceFixture
    {
        static readonly Lazy<ObreFenService> _service = new Lazy<ObreFenService>(() =>
        {
            var service = new ObreFenService(LogManager.ServerLog);
            var result = service.InitDbAndApplyMigrations(LogManager.ServerLog);
            if (!result.Ok)
            {
                throw new InvalidOperationException(result.Message);
            }
            service.GetPlayersSync();
            return service;
        });

        public static ObreFenService Service => _service.Value;

        public static void WaitUntil(Func<bool> condition, string what)
        {
            var until = DateTime.UtcNow.AddSeconds(20);
            while (!condition() && DateTime.UtcNow < until)
                System.Threading.Thread.Sleep(50);
            Xunit.Assert.True(condition(), what);
        }
    }
}
