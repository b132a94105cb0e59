// Stand-in for the maker's CD/DVD burning library adav2.dll: objects shared by its drive and project parts.
// A drive is a sub-folder of $ADAV2_DRIVES; its disc is described by the files in it (see README.md).
#pragma once

#include "peru.h"

#include <map>
#include <string>
#include <vector>

namespace adav {

// Types.Results codes the stand-in sets.
enum Result {
    NOERROR = 0, INTERNAL = 1, UNSUPPORTEDAPIVERSION = 2, INVALIDPARAM = 4, NOSUCHOBJECT = 5, NOTFOUND = 6,
    ABORTED = 8, UNSUPPORTEDFORMAT = 12, NOTPREPARED = 13, DEVICE = 15, NODISCINDRIVE = 18, DISCNOTWRITABLE = 20,
    DISCNOTERASABLE = 21, NODESTDISC = 30, NOTENOUGHSPACEONDESTDISC = 32, PROJECTNOTWRITTEN = 33
};

// Types.MediumType values.
enum Medium { UNKNOWN = -1, NONE = 0, CD_ROM = 1, CD_R, CD_RW, DVD_ROM, DVD_RAM, DVD_DASH_R, DVD_DASH_RW,
              DVD_PLUS_R, DVD_PLUS_RW, DVD_PLUS_R_DL, DVD_DASH_R_DL, BD_ROM, BD_R, BD_RE };

const int BLOCK_AUDIO = 2352;  // bytes of 44.1 kHz 16-bit stereo PCM per block (75 blocks = 1 s)
const int BLOCK_DATA = 2048;   // bytes a block holds on a data track

// Fails with the code (last error, log line) and returns 0.
int fail(int code, const std::string& what);
// Clears the last error and returns 1.
int ok();
void log(const std::string& line);

class Drive : public peru::Object {
public:
    explicit Drive(const std::string& folder);
    std::string folder;
    std::u16string name, path, revision;
    bool open = false, locked = false;
    std::vector<double> speeds;  // last speed list handed out
};

struct Track {
    std::string wav;       // PCM WAV file (drive track or project source)
    int64_t pregap = 0;    // blocks before the track
    int64_t length = 0;    // blocks
    std::map<int, std::u16string> text;  // CD-TEXT by field
};

// A disc in a drive (read from its folder) or the disc a project composes (drive == nullptr).
// Neither is ever released by the caller, so both live as long as the process.
class Disc : public peru::Object {
public:
    Drive* drive = nullptr;
    int medium = NONE;
    bool closed = false;
    std::vector<Track> tracks;                       // audio tracks
    bool hasData = false;
    int64_t dataBytes = 0;
    std::u16string title;                            // volume label
    std::vector<std::pair<std::string, std::string>> entries;  // composed data: disc path, source ("" = folder)
    std::u16string manufacturerId = u"EMU00", manufacturerName = u"Emulated media", mediaId;
    std::vector<double> speeds;

    int trackCount() const { return int(tracks.size()) + (hasData ? 1 : 0); }
    int64_t start(int i) const;
    int64_t length(int i) const;
    int64_t pregap(int i) const;
    int64_t capacity() const;
    int64_t used() const { return (start(trackCount() - 1) + length(trackCount() - 1)) * BLOCK_DATA; }
    bool recordable() const;
    bool erasable() const;
    bool writable() const { return recordable() && !closed && used() < capacity(); }
};

// The disc in the drive, read from its folder; nullptr when the tray is open or no medium is in it.
Disc* loadDisc(Drive* drive);
// Writes the medium file of a drive ("<type>[ closed]").
bool writeMedium(Drive* drive, int medium, bool closed);
// Speed list (0.0-terminated) of a medium's family in X (unit 1) or KB/s (unit 2).
std::vector<double> speedList(int medium, int unit);

// A PCM WAV file's format and where its samples lie.
struct Wav {
    bool ok = false;
    int format = 0, channels = 0, rate = 0, bits = 0;
    int64_t offset = 0, bytes = 0;
};
Wav readWav(const std::string& path);

}  // namespace adav
