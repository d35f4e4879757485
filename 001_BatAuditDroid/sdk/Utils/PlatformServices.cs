using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace BatAudit.SDK.Utils
{
    /// <summary>
    /// Shrinks a picture to a number of pixels.
    /// </summary>
    public interface IImageResizer
    {
        Task<byte[]> ResizeImageAsync(byte[] imageData, float maxPixelNb);
    }

    public interface IKeyboardService
    {
        bool IsKeyboardCurrentlyShown();

        void HideKeyboard();
    }

    public interface IReflectionHelper
    {
        Assembly GetEntryAssembly();
    }

    /// <summary>
    /// Opens the app's store page and documents.
    /// </summary>
    public abstract class UriOpenerBase
    {
        public abstract void OpenMarket();

        public abstract Task OpenUris(IEnumerable<string> paths, int index = 0);
    }
}
