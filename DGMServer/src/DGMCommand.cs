/*
 * Custom service command codes for OnCustomCommand, in blocks of 16: each block starts with a code
 * for every enabled screen, followed by codes for screens 1 to 9.
 */
namespace DGMServer
{
    public enum DGMCommand
    {
        nextpaper = 128,
        s1nextpaper,
        s2nextpaper,
        s3nextpaper,
        s4nextpaper,
        s5nextpaper,
        s6nextpaper,
        s7nextpaper,
        s8nextpaper,
        s9nextpaper,
        deletepaper = 144,
        s1deletepaper,
        s2deletepaper,
        s3deletepaper,
        s4deletepaper,
        s5deletepaper,
        s6deletepaper,
        s7deletepaper,
        s8deletepaper,
        s9deletepaper,
        favoritepapper = 160,
        s1favpapper,
        s2favpapper,
        s3favpapper,
        s4favpapper,
        s5favpapper,
        s6favpapper,
        s7favpapper,
        s8favpapper,
        s9favpapper,
        /// <summary>
        /// reloadconfig and syncconfig follow as 177 and 178; they reread or rewrite the config
        /// file.
        /// </summary>
        updatelist = 176,
        reloadconfig,
        syncconfig
    }
}
