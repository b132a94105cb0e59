// Stand-in for the maker's CD/DVD burning library adav2.dll: the library, its errors and log, the drives
// emulated from the sub-folders of $ADAV2_DRIVES, and the discs described by the files in them.
#include "adav2.h"

#include <algorithm>
#include <atomic>
#include <cmath>
#include <cstdlib>
#include <filesystem>
#include <fstream>
#include <mutex>
#include <sstream>

namespace fs = std::filesystem;
using namespace adav;
using peru::as;

typedef void (*DriveCb)(void* drive, uint32_t status);

namespace {

std::atomic<int> lastError(NOERROR);
std::mutex logLock;
std::string logText;
std::u16string logCopy, infoCopy;

const char16_t* const messages[] = {
    u"No error", u"Internal error", u"Unsupported API version", u"Out of memory", u"Invalid parameter",
    u"No such object", u"Not found", u"Not supported", u"Aborted", u"Already exists", u"Not a file",
    u"Not a folder", u"Unsupported format", u"Not prepared", u"Incompatible file format", u"Device error",
    u"Device cannot write", u"Buffer underrun", u"No disc in drive", u"Disc is not virtual",
    u"Disc is not writable", u"Disc is not erasable", u"Disc lost", u"Disc contents in use", u"Disc is empty",
    u"Disc is not empty", u"No data component", u"No audio component", u"No video component",
    u"Unsupported disc type", u"No destination disc", u"No source disc", u"Not enough space on destination disc",
    u"Project not written", u"Cannot read input", u"Stream already open", u"Stream not open",
    u"Incompatible file system", u"Broken file system", u"Destination disc lost", u"Source disc lost",
    u"Invalid license"};

const char* const mediumNames[] = {"CD_ROM", "CD_R", "CD_RW", "DVD_ROM", "DVD_RAM", "DVD_DASH_R", "DVD_DASH_RW",
                                   "DVD_PLUS_R", "DVD_PLUS_RW", "DVD_PLUS_R_DL", "DVD_DASH_R_DL", "BD_ROM",
                                   "BD_R", "BD_RE"};

const char* const textFields[] = {"TITLE", "PERFORMER", "SONGWRITER", "COMPOSER", "ARRANGER", "MESSAGE"};

class Library : public peru::Object {
public:
    ~Library() override {
        for (Drive* d : drives) d->release();
    }
    std::vector<Drive*> drives;
    DriveCb callback = nullptr;
};

std::string drivesFolder() {
    const char* folder = getenv("ADAV2_DRIVES");
    return folder ? folder : "";
}

std::string readFile(const fs::path& p) {
    std::ifstream in(p, std::ios::binary);
    std::ostringstream s;
    s << in.rdbuf();
    return s.str();
}

int64_t readInt(std::ifstream& in, int bytes) {
    unsigned char b[4] = {0, 0, 0, 0};
    in.read(reinterpret_cast<char*>(b), bytes);
    return b[0] | (b[1] << 8) | (b[2] << 16) | (int64_t(b[3]) << 24);
}

// Medium family: 0 CD, 1 DVD, 2 DVD double layer, 3 BD.
int family(int medium) {
    if (medium >= DVD_ROM && medium <= DVD_PLUS_RW) return 1;
    if (medium == DVD_PLUS_R_DL || medium == DVD_DASH_R_DL) return 2;
    if (medium >= BD_ROM) return 3;
    return 0;
}

// Sets the tray's open or locked state.
int tray(void* h, bool Drive::*state, bool value) {
    Drive* d = as<Drive>(h);
    if (!d) return fail(INVALIDPARAM, "tray: no drive");
    d->*state = value;
    return ok();
}

// A text member of a drive or disc (owned by it), or NULL.
template <class T> const char16_t* text(void* h, std::u16string T::*field) {
    T* o = as<T>(h);
    return o ? (o->*field).c_str() : nullptr;
}

}  // namespace

namespace adav {

int fail(int code, const std::string& what) {
    lastError = code;
    log("Error " + std::to_string(code) + ": " + what);
    return 0;
}

int ok() {
    lastError = NOERROR;
    return 1;
}

void log(const std::string& line) {
    std::lock_guard<std::mutex> guard(logLock);
    logText += line + "\n";
}

Drive::Drive(const std::string& f) : folder(f) {
    name = peru::fromUtf8(fs::path(f).filename().string());
    path = peru::fromUtf8(f);
    revision = u"1.0";
}

int64_t Disc::start(int i) const {
    if (i < 0 || i >= trackCount()) return 0;
    return i == 0 ? 0 : start(i - 1) + length(i - 1) + pregap(i);
}

int64_t Disc::length(int i) const {
    if (i < 0 || i >= trackCount()) return 0;
    return i < int(tracks.size()) ? tracks[i].length : (dataBytes + BLOCK_DATA - 1) / BLOCK_DATA;
}

int64_t Disc::pregap(int i) const {
    if (i < 0 || i >= int(tracks.size())) return 0;
    return tracks[i].pregap;
}

int64_t Disc::capacity() const {
    static const int64_t bytes[] = {737280000LL, 4700372992LL, 8547991552LL, 25025314816LL};
    return bytes[family(medium)];
}

bool Disc::recordable() const {
    return medium > NONE && medium != CD_ROM && medium != DVD_ROM && medium != BD_ROM;
}

bool Disc::erasable() const {
    return medium == CD_RW || medium == DVD_RAM || medium == DVD_DASH_RW || medium == DVD_PLUS_RW || medium == BD_RE;
}

std::vector<double> speedList(int medium, int unit) {
    static const std::vector<double> x[] = {{4, 8, 16, 24, 48}, {2, 4, 8, 16}, {2, 4, 8, 16}, {2, 4, 6}};
    static const double kbPerX[] = {176.4, 1385, 1385, 4496};
    int f = family(medium);
    std::vector<double> list;
    for (double s : x[f]) list.push_back(unit == 2 ? s * kbPerX[f] : s);
    list.push_back(0.0);
    return list;
}

Wav readWav(const std::string& path) {
    Wav w;
    std::ifstream in(path, std::ios::binary);
    char id[5] = {0};
    if (!in.read(id, 4) || std::string(id) != "RIFF") return w;
    readInt(in, 4);
    if (!in.read(id, 4) || std::string(id) != "WAVE") return w;
    while (in.read(id, 4)) {
        int64_t size = readInt(in, 4);
        int64_t at = in.tellg();
        if (std::string(id) == "fmt ") {
            w.format = int(readInt(in, 2));
            w.channels = int(readInt(in, 2));
            w.rate = int(readInt(in, 4));
            readInt(in, 4);
            readInt(in, 2);
            w.bits = int(readInt(in, 2));
        } else if (std::string(id) == "data") {
            w.offset = at;
            w.bytes = std::min<int64_t>(size, fs::file_size(path) - at);
            w.ok = w.format == 1;
            return w;
        }
        in.seekg(at + size + (size & 1));
    }
    return w;
}

Disc* loadDisc(Drive* drive) {
    fs::path folder(drive->folder);
    std::ifstream medium(folder / "medium");
    if (drive->open || !medium) return nullptr;
    Disc* disc = new Disc();
    disc->drive = drive;
    drive->addRef();
    std::string word;
    medium >> word;
    disc->medium = UNKNOWN;
    for (int i = 0; i < 14; i++)
        if (word == mediumNames[i]) disc->medium = CD_ROM + i;
    disc->mediaId = peru::fromUtf8("EMU-" + word);
    while (medium >> word) disc->closed = disc->closed || word == "closed";
    for (int n = 1;; n++) {
        char name[16];
        snprintf(name, sizeof name, "Track%02d.wav", n);
        if (!fs::exists(folder / name)) break;
        Track t;
        t.wav = (folder / name).string();
        t.length = (readWav(t.wav).bytes + BLOCK_AUDIO - 1) / BLOCK_AUDIO;
        disc->tracks.push_back(t);
    }
    std::ifstream toc(folder / "toc");
    int n;
    int64_t blocks;
    while (toc >> n >> blocks)
        if (n >= 1 && n <= int(disc->tracks.size())) disc->tracks[n - 1].pregap = blocks;
    std::ifstream cdtext(folder / "cdtext");
    std::string line;
    while (std::getline(cdtext, line)) {
        size_t tab1 = line.find('\t'), tab2 = line.find('\t', tab1 + 1);
        if (tab1 == std::string::npos || tab2 == std::string::npos) continue;
        n = atoi(line.c_str());
        std::string field = line.substr(tab1 + 1, tab2 - tab1 - 1);
        for (int f = 0; f < 6; f++)
            if (field == textFields[f] && n >= 1 && n <= int(disc->tracks.size()))
                disc->tracks[n - 1].text[f] = peru::fromUtf8(line.substr(tab2 + 1));
    }
    disc->hasData = fs::is_directory(folder / "data");
    if (disc->hasData)
        for (auto& e : fs::recursive_directory_iterator(folder / "data"))
            if (e.is_regular_file()) disc->dataBytes += e.file_size();
    if (fs::exists(folder / "label")) {
        std::string label = readFile(folder / "label");
        disc->title = peru::fromUtf8(label.substr(0, label.find('\n')));
    }
    return disc;
}

bool writeMedium(Drive* drive, int medium, bool closed) {
    std::ofstream out(fs::path(drive->folder) / "medium");
    out << (medium > NONE ? mediumNames[medium - 1] : "UNKNOWN") << (closed ? " closed" : "") << "\n";
    return bool(out);
}

}  // namespace adav

// ---- Library

PERU_EXPORT void* ADAV_Initialize(int32_t apiVersion, int32_t extendedSearch) {
    if (apiVersion != 11) {
        fail(UNSUPPORTEDAPIVERSION, "API version " + std::to_string(apiVersion) + " requested, 11 supported");
        return nullptr;
    }
    ok();
    log("Initialized (API 11)");
    return static_cast<peru::Object*>(new Library());
}

PERU_EXPORT int32_t ADAV_GetLastError() { return lastError; }

PERU_EXPORT int32_t ADAV_HasLastError() { return lastError != NOERROR ? 1 : 0; }

PERU_EXPORT const char16_t* ADAV_GetErrorMessageW(int32_t code) {
    return code >= 0 && code < int(sizeof messages / sizeof *messages) ? messages[code] : nullptr;
}

PERU_EXPORT const char16_t* ADAV_GetLogTextW(void*) {
    std::lock_guard<std::mutex> guard(logLock);
    logCopy = peru::fromUtf8(logText);
    return logCopy.c_str();
}

PERU_EXPORT const char16_t* ADAV_GetSystemInfoTextW(void* adav) {
    Library* lib = as<Library>(adav);
    infoCopy = peru::fromUtf8("adav2 stand-in, API 11, drives folder \"" + drivesFolder() + "\", " +
                              std::to_string(lib ? lib->drives.size() : 0) + " drive(s) enumerated");
    return infoCopy.c_str();
}

PERU_EXPORT int32_t ADAV_EnumerateDrives(void* adav) {
    Library* lib = as<Library>(adav);
    if (!lib) return fail(INVALIDPARAM, "EnumerateDrives: no library");
    std::vector<std::string> folders;
    std::error_code ec;
    std::string root = drivesFolder();
    if (!root.empty())
        for (auto& e : fs::directory_iterator(root, ec))
            if (e.is_directory()) folders.push_back(fs::absolute(e.path()).lexically_normal().string());
    std::sort(folders.begin(), folders.end());
    std::vector<Drive*> drives;
    for (const std::string& f : folders) {
        auto known = std::find_if(lib->drives.begin(), lib->drives.end(), [&](Drive* d) { return d->folder == f; });
        Drive* d = known != lib->drives.end() ? *known : new Drive(f);
        if (known != lib->drives.end()) d->addRef();
        drives.push_back(d);
    }
    for (Drive* d : lib->drives) d->release();
    lib->drives = drives;
    log("Enumerated " + std::to_string(drives.size()) + " drive(s) in \"" + root + "\"");
    return ok();
}

PERU_EXPORT int32_t ADAV_GetDriveCount(void* adav) {
    Library* lib = as<Library>(adav);
    return lib ? int32_t(lib->drives.size()) : 0;
}

PERU_EXPORT void* ADAV_OpenDrive(void* adav, int32_t index) {
    Library* lib = as<Library>(adav);
    if (!lib || index < 0 || index >= int(lib->drives.size())) {
        fail(NOSUCHOBJECT, "OpenDrive: no drive " + std::to_string(index));
        return nullptr;
    }
    lib->drives[index]->addRef();
    ok();
    return static_cast<peru::Object*>(lib->drives[index]);
}

PERU_EXPORT int32_t ADAV_SetDriveUpdateCallback(void* adav, DriveCb cb) {
    Library* lib = as<Library>(adav);
    if (!lib) return fail(INVALIDPARAM, "SetDriveUpdateCallback: no library");
    lib->callback = cb;
    return ok();
}

PERU_EXPORT void ADAV_AddRef(void* obj) {
    if (obj) static_cast<peru::Object*>(obj)->addRef();
}

PERU_EXPORT void ADAV_Release(void* obj) {
    if (obj) static_cast<peru::Object*>(obj)->release();
}

// ---- Drive

PERU_EXPORT const char16_t* ADAV_DriveGetNameW(void* h) { return text(h, &Drive::name); }

PERU_EXPORT const char16_t* ADAV_DriveGetPathW(void* h) { return text(h, &Drive::path); }

PERU_EXPORT const char16_t* ADAV_DriveGetRevisionW(void* h) { return text(h, &Drive::revision); }

PERU_EXPORT int32_t ADAV_DriveCheckDisc(void* h, int32_t, void*) {
    Drive* d = as<Drive>(h);
    return d && !d->open && fs::exists(fs::path(d->folder) / "medium") ? 1 : 0;
}

PERU_EXPORT int32_t ADAV_DriveOpenTray(void* h) {
    Drive* d = as<Drive>(h);
    if (d && d->locked) return fail(DEVICE, "OpenTray: the tray of " + peru::utf8(d->name) + " is locked");
    return tray(h, &Drive::open, true);
}

PERU_EXPORT int32_t ADAV_DriveCloseTray(void* h) { return tray(h, &Drive::open, false); }

PERU_EXPORT int32_t ADAV_DriveLockTray(void* h) { return tray(h, &Drive::locked, true); }

PERU_EXPORT int32_t ADAV_DriveUnlockTray(void* h) { return tray(h, &Drive::locked, false); }

PERU_EXPORT int32_t ADAV_DriveCanCloseTray(void* h) { return as<Drive>(h) ? 1 : 0; }

PERU_EXPORT int32_t ADAV_DriveIsTrayOpen(void* h) {
    Drive* d = as<Drive>(h);
    return d && d->open ? 1 : 0;
}

PERU_EXPORT const double* ADAV_DriveGetReadSpeedList(void* h, int32_t mediumType, int32_t unit) {
    static const double none = 0.0;
    Drive* d = as<Drive>(h);
    if (!d) return &none;
    d->speeds = speedList(mediumType, unit);
    return d->speeds.data();
}

PERU_EXPORT void* ADAV_DriveOpenDisc(void* h) {
    Drive* d = as<Drive>(h);
    Disc* disc = d ? loadDisc(d) : nullptr;
    if (!disc) fail(NODISCINDRIVE, "OpenDisc: no disc in the drive");
    else ok();
    return static_cast<peru::Object*>(disc);
}

// ---- Disc

PERU_EXPORT int32_t ADAV_DiscHasDataComponent(void* h) {
    Disc* d = as<Disc>(h);
    return d && d->hasData ? 1 : 0;
}

PERU_EXPORT int32_t ADAV_DiscHasAudioComponent(void* h) {
    Disc* d = as<Disc>(h);
    return d && !d->tracks.empty() ? 1 : 0;
}

PERU_EXPORT int32_t ADAV_DiscIsEmpty(void* h) {
    Disc* d = as<Disc>(h);
    return d && d->trackCount() == 0 ? 1 : 0;
}

PERU_EXPORT int32_t ADAV_DiscGetMediumType(void* h) {
    Disc* d = as<Disc>(h);
    return d ? d->medium : UNKNOWN;
}

PERU_EXPORT int32_t ADAV_DiscIsWritable(void* h) {
    Disc* d = as<Disc>(h);
    return d && d->writable() ? 1 : 0;
}

PERU_EXPORT int32_t ADAV_DiscIsErasable(void* h) {
    Disc* d = as<Disc>(h);
    return d && d->erasable() ? 1 : 0;
}

PERU_EXPORT int32_t ADAV_DiscIsMDisc(void*) { return 0; }

PERU_EXPORT int32_t ADAV_DiscHasHiddenAudioTrackInPregap(void* h) {
    Disc* d = as<Disc>(h);
    return d && d->pregap(0) > 0 ? 1 : 0;
}

PERU_EXPORT int64_t ADAV_DiscGetCapacityBytes(void* h) {
    Disc* d = as<Disc>(h);
    if (!d) return 0;
    return d->writable() ? d->capacity() - d->used() : d->used();
}

PERU_EXPORT const char16_t* ADAV_DiscManufacturerGetIdW(void* h) { return text(h, &Disc::manufacturerId); }

PERU_EXPORT const char16_t* ADAV_DiscManufacturerGetNameW(void* h) { return text(h, &Disc::manufacturerName); }

PERU_EXPORT const char16_t* ADAV_DiscGetMediaIdW(void* h) { return text(h, &Disc::mediaId); }

PERU_EXPORT const double* ADAV_DiscGetWriteSpeedList(void* h, int32_t unit) {
    Disc* d = as<Disc>(h);
    if (!d || !d->writable()) return nullptr;
    d->speeds = speedList(d->medium, unit);
    return d->speeds.data();
}

PERU_EXPORT int32_t ADAV_DiscAudioGetSegmentCount(void* h) {
    Disc* d = as<Disc>(h);
    return d ? int32_t(d->tracks.size()) : 0;
}

PERU_EXPORT int32_t ADAV_DiscGetTrackCount(void* h) {
    Disc* d = as<Disc>(h);
    return d ? d->trackCount() : 0;
}

PERU_EXPORT int64_t ADAV_DiscGetTrackStartBlocks(void* h, int32_t i) {
    Disc* d = as<Disc>(h);
    return d ? d->start(i) : 0;
}

PERU_EXPORT int64_t ADAV_DiscGetTrackLengthBlocks(void* h, int32_t i) {
    Disc* d = as<Disc>(h);
    return d ? d->length(i) : 0;
}

PERU_EXPORT int64_t ADAV_DiscGetTrackPregap(void* h, int32_t i) {
    Disc* d = as<Disc>(h);
    return d ? d->pregap(i) : 0;
}

PERU_EXPORT const char16_t* ADAV_DiscAudioGetSegmentMetaDataStringW(void* h, int32_t track, int32_t field) {
    Disc* d = as<Disc>(h);
    if (!d || track < 0 || track >= int(d->tracks.size())) return nullptr;
    auto text = d->tracks[track].text.find(field);
    return text != d->tracks[track].text.end() ? text->second.c_str() : nullptr;
}

PERU_EXPORT int32_t ADAV_DiscDataSetTitleW(void* h, const char16_t* title) {
    Disc* d = as<Disc>(h);
    if (!d) return fail(INVALIDPARAM, "SetTitle: no disc");
    d->title = peru::u16(title);
    return ok();
}

PERU_EXPORT const char16_t* ADAV_DiscDataGetTitleW(void* h) { return text(h, &Disc::title); }
