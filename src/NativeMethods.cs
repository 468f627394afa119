/*
 * Declares the managed copies of the libogg and libvorbis structs and the C entry points that read
 * and write Ogg Vorbis through them. Decoding copies file bytes into an ogg_sync_state, pulls
 * pages into the ogg_stream_state for their serial number, then pulls packets. The three header
 * packets go to vorbis_synthesis_headerin before audio packets pass through synthesis, blockin,
 * pcmout and read. Encoding runs the other way, from vorbis_info_init and vorbis_encode_init_vbr
 * through headerout and analysis blocks to packetin and pageout or flush. Each state is set up by
 * its init call before use and released by its clear call.
 */
using System;
using System.Runtime.InteropServices;

namespace Voicehandler
{
    // Layouts follow libogg 1.3 and libvorbis 1.3. A C long is 32 bits on 64-bit Windows and 64
    // bits on 64-bit Linux, so such fields are CLong; the fields the code reads keep the types it
    // reads them as. Structs whose fields are never read are opaque blocks at least as large as
    // the native struct. All are blittable: libvorbis keeps pointers to the vorbis_info and
    // vorbis_dsp_state it is handed, so they must be passed by address and not copied.

    [StructLayout(LayoutKind.Sequential, Size = 64)]
    public struct ogg_sync_state
    {
    }

    /// <summary>
    /// Filled by ogg_stream_init for one logical stream's serial number and released by
    /// ogg_stream_clear; managed code never looks inside it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 512)]
    public struct ogg_stream_state
    {
    }

    /// <summary>
    /// Filled by ogg_sync_pageout or ogg_stream_pageout/flush with pointers into buffers the
    /// producing state owns, so header and body stay valid only until the next call on that state.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ogg_page
    {
        public IntPtr header;
        /// <summary>
        /// A whole page is header_len bytes at header followed by body_len bytes at body; a writer
        /// copies both, in that order.
        /// </summary>
        public int header_len;
        public IntPtr body;
        public int body_len;
    }

    /// <summary>
    /// One compressed packet: packet points into memory owned by the state that produced it, and
    /// bytes is its length.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ogg_packet
    {
        public IntPtr packet;
        public CLong bytes;
        /// <summary>
        /// b_o_s is non-zero only on a logical stream's first packet, and e_o_s only on its last.
        /// </summary>
        public CLong b_o_s;
        public CLong e_o_s;
        public long granulepos;
        public long packetno;
    }

    /// <summary>
    /// channels and rate are set by vorbis_encode_init_vbr or by decoding the headers; codec_setup
    /// is library-private data that vorbis_info_clear frees.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct vorbis_info
    {
        public int version;
        public int channels;
        public int rate;
        public CLong bitrate_upper;
        public CLong bitrate_nominal;
        public CLong bitrate_lower;
        public CLong bitrate_window;
        public IntPtr codec_setup;
    }

    /// <summary>
    /// user_comments holds comments entries of "TAG=value" strings, with their byte lengths in
    /// comment_lengths.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct vorbis_comment
    {
        public IntPtr user_comments;
        public IntPtr comment_lengths;
        public int comments;
        public IntPtr vendor;
    }

    /// <summary>
    /// Init keeps a pointer to the vorbis_info it is given, so that vorbis_info must stay in place
    /// until vorbis_dsp_clear.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 256)]
    public struct vorbis_dsp_state
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 256)]
    public struct vorbis_block
    {
    }

    /// <summary>
    /// P/Invoke to the Xiph libraries: libogg, libvorbis and libvorbisenc (on Windows
    /// libogg.dll, libvorbis.dll and libvorbisenc.dll beside the exe).
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Bare names with no path or extension, so the runtime probes the platform's usual file
        /// names for each library.
        /// </summary>
        const string Ogg = "libogg";
        const string Vorbis = "libvorbis";
        const string VorbisEnc = "libvorbisenc";

        // libogg
        [DllImport(Ogg, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ogg_sync_init(ref ogg_sync_state oy);
        /// <summary>
        /// Each clear frees what the library allocated inside the struct; the struct itself stays
        /// managed memory.
        /// </summary>
        [DllImport(Ogg, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ogg_sync_clear(ref ogg_sync_state oy);
        /// <summary>
        /// ogg_sync_buffer returns space for at least size bytes inside the sync state; the caller
        /// copies data there and reports the count with ogg_sync_wrote before asking for pages.
        /// </summary>
        [DllImport(Ogg, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ogg_sync_buffer(ref ogg_sync_state oy, nint size);
        [DllImport(Ogg, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ogg_sync_wrote(ref ogg_sync_state oy, nint bytes);
        /// <summary>
        /// ogg_sync_pageout returns 1 with a page in og, 0 when more data is needed, and a negative
        /// value after skipping bytes to regain sync.
        /// </summary>
        [DllImport(Ogg, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ogg_sync_pageout(ref ogg_sync_state oy, ref ogg_page og);
        [DllImport(Ogg, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ogg_stream_init(ref ogg_stream_state os, int serialno);
        [DllImport(Ogg, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ogg_stream_clear(ref ogg_stream_state os);
        /// <summary>
        /// A page is accepted only by the stream whose serial number it carries; packetout then
        /// returns 1 per packet, 0 once drained, and -1 on a gap.
        /// </summary>
        [DllImport(Ogg, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ogg_stream_pagein(ref ogg_stream_state os, ref ogg_page og);
        [DllImport(Ogg, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ogg_stream_packetout(ref ogg_stream_state os, ref ogg_packet op);
        [DllImport(Ogg, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ogg_stream_packetin(ref ogg_stream_state os, ref ogg_packet op);
        /// <summary>
        /// pageout emits a page only when enough data is queued, while flush forces out whatever is
        /// queued, as needed after the headers and at end of stream.
        /// </summary>
        [DllImport(Ogg, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ogg_stream_pageout(ref ogg_stream_state os, ref ogg_page og);
        [DllImport(Ogg, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ogg_stream_flush(ref ogg_stream_state os, ref ogg_page og);
        [DllImport(Ogg, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ogg_page_serialno(ref ogg_page og);
        [DllImport(Ogg, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ogg_page_eos(ref ogg_page og);

        // libvorbis
        [DllImport(Vorbis, CallingConvention = CallingConvention.Cdecl)]
        public static extern void vorbis_info_init(ref vorbis_info vi);
        [DllImport(Vorbis, CallingConvention = CallingConvention.Cdecl)]
        public static extern void vorbis_info_clear(ref vorbis_info vi);
        [DllImport(Vorbis, CallingConvention = CallingConvention.Cdecl)]
        public static extern void vorbis_comment_init(ref vorbis_comment vc);
        /// <summary>
        /// Both strings are marshalled as temporary null-terminated UTF-8 copies for the call, and
        /// libvorbis keeps its own copy of each.
        /// </summary>
        [DllImport(Vorbis, CallingConvention = CallingConvention.Cdecl)]
        public static extern void vorbis_comment_add_tag(ref vorbis_comment vc, [MarshalAs(UnmanagedType.LPUTF8Str)] string tag, [MarshalAs(UnmanagedType.LPUTF8Str)] string contents);
        [DllImport(Vorbis, CallingConvention = CallingConvention.Cdecl)]
        public static extern void vorbis_comment_clear(ref vorbis_comment vc);
        [DllImport(Vorbis, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_block_init(ref vorbis_dsp_state v, ref vorbis_block vb);
        [DllImport(Vorbis, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_block_clear(ref vorbis_block vb);
        [DllImport(Vorbis, CallingConvention = CallingConvention.Cdecl)]
        public static extern void vorbis_dsp_clear(ref vorbis_dsp_state v);
        [DllImport(Vorbis, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_analysis_init(ref vorbis_dsp_state v, ref vorbis_info vi);
        /// <summary>
        /// Fills three packets in order, identification, comment and codebooks, which must all be
        /// in the stream before any audio packet.
        /// </summary>
        [DllImport(Vorbis, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_analysis_headerout(ref vorbis_dsp_state v, ref vorbis_comment vc, ref ogg_packet op, ref ogg_packet op_comm, ref ogg_packet op_code);
        /// <summary>
        /// Returns one float array per channel with room for vals samples; vorbis_analysis_wrote
        /// then reports how many were filled, and 0 marks end of stream.
        /// </summary>
        [DllImport(Vorbis, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr vorbis_analysis_buffer(ref vorbis_dsp_state v, int vals);
        [DllImport(Vorbis, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_analysis_wrote(ref vorbis_dsp_state v, int vals);
        /// <summary>
        /// Returns 1 while a block is ready; each block goes through vorbis_analysis and
        /// vorbis_bitrate_addblock, then flushpacket yields packets until it returns 0.
        /// </summary>
        [DllImport(Vorbis, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_analysis_blockout(ref vorbis_dsp_state v, ref vorbis_block vb);
        [DllImport(Vorbis, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_analysis(ref vorbis_block vb, ref ogg_packet op);
        [DllImport(Vorbis, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_bitrate_addblock(ref vorbis_block vb);
        [DllImport(Vorbis, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_bitrate_flushpacket(ref vorbis_dsp_state vd, ref ogg_packet op);
        /// <summary>
        /// Must see the three header packets in order and returns a negative value for a packet
        /// that is not a valid Vorbis header.
        /// </summary>
        [DllImport(Vorbis, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_synthesis_headerin(ref vorbis_info vi, ref vorbis_comment vc, ref ogg_packet op);
        [DllImport(Vorbis, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_synthesis_init(ref vorbis_dsp_state v, ref vorbis_info vi);
        [DllImport(Vorbis, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_synthesis(ref vorbis_block vb, ref ogg_packet op);
        [DllImport(Vorbis, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_synthesis_blockin(ref vorbis_dsp_state v, ref vorbis_block vb);
        /// <summary>
        /// pcmout returns the samples per channel that are ready and sets pcm to an array of
        /// per-channel float pointers; vorbis_synthesis_read then marks that many consumed.
        /// </summary>
        [DllImport(Vorbis, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_synthesis_pcmout(ref vorbis_dsp_state v, ref IntPtr pcm);
        [DllImport(Vorbis, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_synthesis_read(ref vorbis_dsp_state v, int samples);

        // libvorbisenc
        [DllImport(VorbisEnc, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vorbis_encode_init_vbr(ref vorbis_info vi, nint channels, nint rate, float base_quality);
    }
}
