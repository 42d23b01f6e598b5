using Microsoft.EntityFrameworkCore;

namespace TouchPoint.DBModels
{
    public static class DbSetExtensions
    {
        /// <summary>
        /// Marks every row of the table for deletion; SaveChanges removes them.
        /// </summary>
        public static void Clear<T>(this DbSet<T> dbSet) where T : class
        {
            dbSet.RemoveRange(dbSet);
        }
    }
}
