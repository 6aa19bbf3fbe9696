using System.IO;

namespace Detour
{
    /// <summary>
    /// Objects that save to text and load back from scenario load state.
    /// </summary>
    public interface LoadStoreI
    {
        /// <summary>
        /// Required that May not be ignored.
        /// </summary>
        /// <param name="st"></param>
        void Load(ScenarioLoadState st);

        /// <summary>
        /// For client telling server to create a new instance of the client's truck.
        /// </summary>
        /// <param name="st"></param>
        /// <param name="arbitraryFlag"></param>
        void Load(ScenarioLoadState st, bool arbitraryFlag);

        /// <summary>
        /// Writes the text form that Load reads back.
        /// </summary>
        void Store(TextWriter w);
    }
}
