/*
 * Storage backend contract built on PersistUnit values. Init takes a configuration string, and
 * reads, list queries, saves and deletes run asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelleZo.Persist
{
    public interface IAdapter
    {
        void Init(string initstring);

        Task<object> ExecuteSpecialAsync(string command_string, PersistUnit pu);

        Task<PersistUnit> ReadAsync(PersistUnit pu);

        /// <summary>
        /// Reads by a Guid and a name instead of by a PersistUnit.
        /// </summary>
        Task<PersistUnit> ReadAsync(System.Guid uid, string name);

        Task<List<PersistUnit>> ReadListAsync(PersistUnit pu);

        Task<List<PersistUnit>> ReadListAsync(PersistUnit pu, string whereclausole);

        Task<string> DeleteAsync(PersistUnit pu);

        Task<PersistUnit> SaveAsync(PersistUnit pu);
    }
}
