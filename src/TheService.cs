/*
 * Hands out concrete implementations: each property read builds a new object, and nothing is
 * cached or shared.
 */
using ChartApplication.Repositories;
using ChartApplication.Repositories.SqlServer;
using ChartApplication.Services;

namespace ChartApplication
{
    public sealed class TheService
    {
        public IResultRepository ResultRepository
        {
            get { return new ResultRepository(); }
        }

        public IResultService ResultService
        {
            get { return new ResultService(); }
        }
    }
}
