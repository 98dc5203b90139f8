using System;
using System.Windows;

namespace CommonInstruments.CommonCrossChannelInstrument
{
    /// <summary>
    /// Manages the resources for the user control.
    /// </summary>
    internal static class InternalResourceManager
    {
        /// <summary>
        /// Gets or sets the cross channel instrument resources.
        /// </summary>
        private static ResourceDictionary CrossChannelResources { get; set; }

        /// <summary>
        /// Initializes static members of the <see cref="InternalResourceManager"/> class.
        /// </summary>
        static InternalResourceManager()
        {
            // Loaded once, when the class is first used. The component URI names the
            // CommonInstruments assembly, so the dictionary resolves whichever assembly calls in.
            // If the XAML root is not a ResourceDictionary, the cast yields null.
            CrossChannelResources = Application.LoadComponent(new Uri("/CommonInstruments;component/CommonCrossChannelInstrument/CrossChannelInstrumentResources.xaml", UriKind.Relative)) as ResourceDictionary;
        }

        /// <summary>
        /// Gets a resource.
        /// </summary>
        /// <typeparam name="T">Specifies the resource type.</typeparam>
        /// <param name="resourceKey">Specifies the resource key.</param>
        /// <returns>Returns the resource object.</returns>
        public static T GetResource<T>(string resourceKey) where T : class
        {
            // Returns null when the key is missing or the stored object is not a T.
            return CrossChannelResources[resourceKey] as T;
        }
    }
}
