// Stand-in for VoxelBusters Native Plugins' share sheet (VoxelBusters.NativePlugins and .Sharing): there
// is no native sheet here; what would be shared is logged and the sheet reports CLOSED on a later frame.
using System;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    public enum eShareResult
    {
        CLOSED
    }

    public class ShareSheet
    {
        public string Text { get; set; }

        public string URL { get; set; }

        public Texture2D Image { get; private set; }

        public void AttachImage(Texture2D texture)
        {
            Image = texture;
        }
    }
}

namespace VoxelBusters.NativePlugins.Sharing
{
    public class SharingService
    {
        public void ShowView(ShareSheet sheet, Action<eShareResult> onCompletion)
        {
            Debug.Log($"[Share stand-in] Share sheet: text \"{sheet.Text}\", url \"{sheet.URL}\", image {(sheet.Image != null ? "attached" : "none")}");
            StandIns.LaterFrame.Run(() => onCompletion?.Invoke(eShareResult.CLOSED));
        }
    }
}
