using System.Resources;

namespace Evneno.CountryKit.Gas
{
    /// <summary>
    /// The plug-in's own messages, kept in Messages.resx.
    /// </summary>
    public static class CMessage
    {
        #region Class Members
        #region Private

        private static readonly ResourceManager m_resourceManager =
            new ResourceManager("Evneno.CountryKit.Gas.Messages", typeof(CMessage).Assembly);

        #endregion Private
        #endregion Class Members

        #region Methods
        #region Public

        /// <summary>
        /// The text of a message
        /// </summary>
        /// <param name="key">Message key, for example "CLEAN_HYDRAULIC"</param>
        /// <returns>The message's text</returns>
        public static string Get(string key)
        {
            return m_resourceManager.GetString(key);
        }

        #endregion Public
        #endregion Methods
    }
}
