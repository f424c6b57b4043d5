/*
 * Keeps one shared list of media file extensions and a list of custom selections, and stores both
 * as a serialized file in the user's application data folder. Singleton creates the instance under
 * a lock, stores it in the static field, then runs Configuration. Configuration either loads the
 * saved file or fills in the default extensions and writes them. The order matters: defaultSetting
 * and SaveChanges work on the static field, not on the instance they are called on. The field must
 * therefore be set before Configuration runs, and SaveChanges called on any instance writes the
 * shared one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Serializer;

namespace Configuration
{
	[Serializable]
	public class MediaTypes
	{
		#region Variables

		/// <summary>
		/// Joined to _savePath with a backslash to form the full file path used by both load and
		/// save.
		/// </summary>
		private const string SettingFilename = "MediaTypes.ldp";
		private readonly string _savePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Unpack Monitor\\data";
		
	    /// <summary>
	    /// Guards the check-and-create in Singleton so that concurrent first calls build only one
	    /// instance.
	    /// </summary>
	    private static readonly object padLock = new object();
		/// <summary>
		/// Set by Singleton before configuration runs, and replaced by LoadSettings when a saved
		/// file exists.
		/// </summary>
		private static MediaTypes _mediaTypes = null;
	    public List<String> MediaTypesList = new List<string>();
		/// <summary>
		/// defaultSetting does not touch this list, so it starts empty unless a saved file supplies
		/// entries.
		/// </summary>
		public List<String> CustomSelectedMedias = new List<string>(); 

		#endregion

		#region Constructor

        /// <summary>
        /// Create the MediaTypes class only once.
        /// </summary>
        private MediaTypes()
        {}

		#endregion

		#region Singleton

        /// <summary>
        /// Only the first call reads or writes the file; later calls return the same object without
        /// touching it.
        /// </summary>
        public static MediaTypes Singleton()
        {
            lock (padLock)
            {
                if (_mediaTypes == null)
                {
                    _mediaTypes = new MediaTypes();
					// Perform configuration
					_mediaTypes.Configuration();
                }
                return _mediaTypes;
            }
        }

	    #endregion

		public void Configuration()
		{
			// When no file exists, the defaults are written at once, so the next start loads them
			// instead of rebuilding the list.
			if (File.Exists(_savePath + "\\" + SettingFilename))
				LoadSettings();
			else
			{
				defaultSetting();
				SaveChanges();
			}
		}

	    public void LoadSettings()
		{
			var serializer = new Serializer.Serializer();
			// The deserialized object, or an empty one when the result is null, replaces the
			// instance Singleton just created, and Singleton returns it; the lists in the
			// discarded instance are lost.
			_mediaTypes = (MediaTypes)serializer.DeSerializeObject(_savePath + "\\" + SettingFilename, new MediaTypes()) ?? new MediaTypes();
		}

        public void SaveChanges()
        {
			try
			{
				var serializer = new Serializer.Serializer();
				// Writes the static instance rather than this, so an instance held from before a
				// reload still saves the current shared lists.
				serializer.SerializeObjectOnNewSingleObject(_savePath + "\\" + SettingFilename, _mediaTypes);
			}
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so the caller cannot tell that the file was
                // not written.
                ErrorLogger.noteError(e.Message, ErrorLogger.LogType.GeneralError, false);
            }
        }

        /// <summary>
        /// Appends to the list rather than replacing it, so running it on an instance that already
        /// has entries adds a second copy of each.
        /// </summary>
        private void defaultSetting()
		{
			// Each entry is a lowercase extension with its leading dot. AddRange keeps the given
			// order and keeps repeated extensions as separate entries, so the list holds some
			// values more than once.
			_mediaTypes.MediaTypesList.AddRange(new[] { ".264", ".3g2", ".3gp", ".3gp2", ".3gpp", ".3gpp2", ".3mm", ".3p2", ".60d", ".787", ".aaf", ".aep", ".aepx", ".aet", ".aetx", ".ajp", ".amv", ".amx", ".arf", ".asf", ".asx", ".avb", ".avd", ".avi", ".avs", ".avs", ".axm", ".bdm", ".bdmv", ".bik", ".bin", ".bix", ".bmk", ".box", ".bs4", ".bsf", ".byu", ".camproj", ".camrec", ".clpi", ".cmmp", ".cmmtpl", ".cmproj", ".cmrec", ".cpi", ".cvc", ".d2v", ".d3v", ".dat", ".dav", ".dce", ".dck", ".ddat", ".dif", ".dir", ".divx", ".dlx", ".dmb", ".dmsm", ".dmsm3d", ".dmss", ".dnc", ".dpg", ".dream", ".dsy", ".dv", ".dv-avi", ".dv4", ".dvdmedia", ".dvr-ms", ".dvx", ".dxr", ".dzm", ".dzp", ".dzt", ".evo", ".eye", ".f4p", ".f4v", ".fbr", ".fbr", ".fbz", ".fcp", ".flc", ".flh", ".fli", ".flv", ".flx", ".gfp", ".gl", ".grasp", ".gts", ".gvi", ".gvp", ".hdmov", ".hkm", ".ifo", ".imovieproj", ".imovieproject", ".iva", ".ivf", ".ivr", ".ivs", ".izz", ".izzy", ".jts", ".lsf", ".lsx", ".m15", ".m1pg", ".m1v", ".m21", ".m21", ".m2a", ".m2p", ".m2t", ".m2ts", ".m2v", ".m4e", ".m4u", ".m4v", ".m75", ".meta", ".mgv", ".mj2", ".mjp", ".mjpg", ".mkv", ".mmv", ".mnv", ".mod", ".modd", ".moff", ".moi", ".moov", ".mov", ".movie", ".mp21", ".mp21", ".mp2v", ".mp4", ".mp4v", ".mpe", ".mpeg", ".mpeg4", ".mpf", ".mpg", ".mpg2", ".mpgindex", ".mpl", ".mpls", ".mpsub", ".mpv", ".mpv2", ".mqv", ".msdvd", ".msh", ".mswmm", ".mts", ".mtv", ".mvb", ".mvc", ".mvd", ".mve", ".mvp", ".mvy", ".mxf", ".mys", ".ncor", ".nsv", ".nuv", ".nvc", ".ogm", ".ogv", ".ogx", ".osp", ".par", ".pds", ".pgi", ".piv", ".playlist", ".pmf", ".prel", ".pro", ".prproj", ".psh", ".pssd", ".pva", ".pvr", ".pxv", ".qt", ".qtch", ".qtl", ".qtm", ".qtz", ".r3d", ".rcproject", ".rdb", ".rec", ".rm", ".rmd", ".rmp", ".rms", ".rmvb", ".roq", ".rp", ".rts", ".rts", ".rum", ".rv", ".sbk", ".sbt", ".scm", ".scm", ".scn", ".sec", ".seq", ".sfvidcap", ".smi", ".smil", ".smk", ".sml", ".smv", ".spl", ".srt", ".ssm", ".str", ".stx", ".svi", ".swf", ".swi", ".swt", ".tda3mt", ".tivo", ".tix", ".tod", ".tp", ".tp0", ".tpd", ".tpr", ".trp", ".ts", ".tvs", ".vc1", ".vcpf", ".vcr", ".vcv", ".vdo", ".vdr", ".veg", ".vem", ".vf", ".vfw", ".vfz", ".vgz", ".vid", ".viewlet", ".viv", ".vivo", ".vlab", ".vob", ".vp3", ".vp6", ".vp7", ".vpj", ".vro", ".vs4", ".vse", ".vsp", ".w32", ".wcp", ".webm", ".wlmp", ".wm", ".wmd", ".wmmp", ".wmv", ".wmx", ".wp3", ".wpl", ".wtv", ".wvx", ".xfl", ".xvid", ".yuv", ".zm1", ".zm2", ".zm3", ".zmv", ".4mp", ".669", ".6cm", ".8cm", ".8med", ".8svx", ".a2m", ".aa", ".aa3", ".aac", ".aax", ".abc", ".abm", ".ac3", ".acd", ".acd-bak", ".acd-zip", ".acm", ".act", ".adg", ".afc", ".agm", ".ahx", ".aif", ".aifc", ".aiff", ".ais", ".akp", ".al", ".alaw", ".all", ".amf", ".amr", ".ams", ".ams", ".aob", ".ape", ".apf", ".apl", ".ase", ".at3", ".atrac", ".au", ".aud", ".aup", ".avr", ".awb", ".ay", ".band", ".bap", ".bdd", ".box", ".bun", ".bwf", ".c01", ".caf", ".cda", ".cdda", ".cdr", ".cel", ".cfa", ".cidb", ".cmf", ".copy", ".cpr", ".cpt", ".csh", ".cwp", ".d00", ".d01", ".dcf", ".dcm", ".dct", ".ddt", ".dewf", ".df2", ".dfc", ".dig", ".dig", ".dls", ".dm", ".dmf", ".dmsa", ".dmse", ".dra", ".drg", ".ds", ".dsf", ".dsm", ".dsp", ".dss", ".dtm", ".dts", ".dtshd", ".dvf", ".dwd", ".ear", ".efa", ".efe", ".efk", ".efq", ".efs", ".efv", ".emd", ".emp", ".emx", ".esps", ".expressionmap", ".f2r", ".f32", ".f3r", ".f4a", ".f64", ".far", ".fff", ".flac", ".flp", ".fls", ".frg", ".fsm", ".ftm", ".fzb", ".fzf", ".fzv", ".g721", ".g723", ".g726", ".gbproj", ".gig", ".gp5", ".gpbank", ".gpk", ".gpx", ".groove", ".gsm", ".gsm", ".h0", ".hdp", ".hma", ".hsb", ".ics", ".iff", ".imf", ".imp", ".ins", ".ins", ".it", ".iti", ".its", ".jam", ".jam", ".k25", ".k26", ".kar", ".kin", ".kit", ".kmp", ".koz", ".koz", ".kpl", ".krz", ".ksc", ".ksf", ".kt2", ".kt3", ".ktp", ".l", ".la", ".lqt", ".lso", ".lvp", ".lwv", ".m1a", ".m3u", ".m3u8", ".m4a", ".m4b", ".m4p", ".m4r", ".ma1", ".mdl", ".med", ".mgv", ".mid", ".midi", ".miniusf", ".mka", ".mlp", ".mmf", ".mmm", ".mmp", ".mo3", ".mod", ".mp1", ".mp2", ".mp3", ".mpa", ".mpc", ".mpga", ".mpu", ".mp_", ".mscx", ".mscz", ".msv", ".mt2", ".mt9", ".mte", ".mti", ".mtm", ".mtp", ".mts", ".mus", ".musa", ".mws", ".mxl", ".mzp", ".nap", ".nki", ".nra", ".nrt", ".nsa", ".nsf", ".nst", ".ntn", ".nvf", ".nwc", ".odm", ".oga", ".ogg", ".okt", ".oma", ".omf", ".omg", ".omx", ".ots", ".ove", ".ovw", ".ovw", ".pac", ".pat", ".pbf", ".pca", ".pcast", ".pcg", ".pcm", ".peak", ".pek", ".phy", ".pk", ".pla", ".pls", ".pna", ".ppc", ".ppcx", ".prg", ".prg", ".psf", ".psm", ".psy", ".ptf", ".ptm", ".pts", ".pvc", ".qcp", ".r", ".r1m", ".ra", ".ram", ".raw", ".rax", ".rbs", ".rbs", ".rcy", ".rex", ".rfl", ".rip", ".rmf", ".rmi", ".rmj", ".rmm", ".rmx", ".rng", ".rns", ".rol", ".rsn", ".rso", ".rti", ".rtm", ".rts", ".rvx", ".rx2", ".s3i", ".s3m", ".s3z", ".saf", ".sam", ".sap", ".sb", ".sbg", ".sbi", ".sbk", ".sc2", ".sd", ".sd", ".sd2", ".sd2f", ".sdat", ".sdii", ".sds", ".sdt", ".sdx", ".seg", ".seq", ".ses", ".sf", ".sf2", ".sfk", ".sfl", ".shn", ".sib", ".sid", ".sid", ".smf", ".smp", ".snd", ".snd", ".snd", ".sng", ".sng", ".sou", ".sppack", ".sprg", ".spx", ".sseq", ".sseq", ".ssnd", ".stm", ".stx", ".sty", ".svx", ".sw", ".swa", ".syh", ".syn", ".syw", ".syx", ".td0", ".tfmx", ".tg", ".thx", ".toc", ".tsp", ".tta", ".txw", ".u", ".ub", ".ulaw", ".ult", ".ulw", ".uni", ".usf", ".usflib", ".uw", ".uwf", ".vag", ".val", ".vap", ".vc3", ".vgm", ".vgz", ".vmd", ".vmf", ".vmf", ".voc", ".voi", ".vox", ".vpm", ".vqf", ".vrf", ".vtx", ".vyf", ".w01", ".wav", ".wav", ".wave", ".wax", ".wfb", ".wfd", ".wfp", ".wma", ".wow", ".wpk", ".wproj", ".wrk", ".wus", ".wut", ".wv", ".wvc", ".wve", ".wwu", ".wyz", ".xa", ".xa", ".xfs", ".xi", ".xm", ".xmf", ".xmi", ".xmz", ".xp", ".xrns", ".xsb", ".xspf", ".xt", ".xwb", ".ym", ".zvd", ".zvr", ".iso", ".img", ".bin", ".ccd", ".cso", ".mds" });
		    }
	}
}
