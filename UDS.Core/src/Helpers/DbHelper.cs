/*
 * Inserts an entity, or copies its values onto the row matched by a predicate, then saves unless
 * told not to.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace UDS.Core.Helpers
{
    public static class DbHelper
    {
        public static async Task<T> CreateOrUpdate<T>(DbContext ctx, T entity, System.Linq.Expressions.Expression<Func<T, bool>> expression, bool isCommit = true) where T: class 
        {
            T curEntity = await ctx.Set<T>().FirstOrDefaultAsync(expression);
            if (curEntity == null)
            {
                ctx.Entry(entity).State = EntityState.Added;
            }
            else
            {
                // Every public property is copied by name, the key included, so the tracked row
                // takes the new values and EF sees them as changes at save.
                var fields = entity.GetType().GetProperties();
                foreach (var field in fields)
                {
                    var curField = curEntity.GetType().GetProperty(field.Name);
                    if (curField.CanWrite)
                    {
                        curField.SetValue(curEntity, field.GetValue(entity));
                    }
                }
            }

            // Passing false leaves the change pending in the context for a later save.
            if (isCommit)
            {
                await ctx.SaveChangesAsync();
            }

            // Returns the tracked instance: the existing row when one matched, otherwise the newly
            // added argument.
            return curEntity ?? entity;
        }
    }
}
