using System;

namespace Presentation.Infra.Context
{
    public static class Context
    {
        public static TimeSpan TimeOut { get; set; } = TimeSpan.FromSeconds(60);
    }
}
