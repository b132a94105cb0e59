// Stand-in for the maker's CD/DVD burning library adav2.dll: audio CD, data disc and erase projects, written
// into the destination drive's folder with progress, abort and verification.
#include "adav2.h"

#include <cmath>
#include <filesystem>
#include <fstream>

namespace fs = std::filesystem;
using namespace adav;
using peru::as;

typedef int32_t (*ProgressCb)(void* context, void* adav, int32_t action, double progress);

namespace {

enum Kind { AUDIO, DATA, ERASE };
enum Action { PROJECTWRITE = 2, PROJECTVERIFYWRITE = 4 };

// One file copied to the disc: bytes of `from` at fromAt land in `to` at toAt.
struct Copy {
    std::string from, to;
    int64_t fromAt = 0, toAt = 0, bytes = 0;
};

class Project : public peru::Object {
public:
    Kind kind = AUDIO;
    void* adav = nullptr;
    Disc* disc = nullptr;  // the disc being composed (none for erasing)
    Disc* dest = nullptr;
    double speed = 0;
    int speedUnit = 1, writeMode = -1, type = 0, udf = 0, finalize = 0, openTray = 0;
    ProgressCb callback = nullptr;
    void* context = nullptr;
    std::vector<Copy> written;

    // Reports progress; false when the caller asks to abort.
    bool progress(int action, double value) { return !callback || callback(context, adav, action, value) != 0; }
};

const char* const udfNames[] = {"ISO 9660/Joliet", "UDF 1.02", "UDF 1.50", "", "", "UDF 2.50", "UDF 2.60"};

void* create(void* adav, Kind kind) {
    if (!adav) {
        fail(INVALIDPARAM, "CreateProject: no library");
        return nullptr;
    }
    Project* p = new Project();
    p->kind = kind;
    p->adav = adav;
    if (kind != ERASE) p->disc = new Disc();
    ok();
    return static_cast<peru::Object*>(p);
}

// Sets one setting of a project.
int set(void* h, int Project::*setting, int value) {
    Project* p = as<Project>(h);
    if (!p) return fail(INVALIDPARAM, "no project");
    p->*setting = value;
    return ok();
}

fs::path onDisc(const fs::path& data, const std::string& discPath) {
    return data / fs::path(discPath).relative_path();
}

void writeWavHeader(std::ofstream& out, int64_t bytes) {
    auto put = [&](uint32_t v, int n) { for (int i = 0; i < n; i++) out.put(char((v >> (8 * i)) & 0xFF)); };
    out.write("RIFF", 4);
    put(uint32_t(36 + bytes), 4);
    out.write("WAVEfmt ", 8);
    put(16, 4);
    put(1, 2);
    put(2, 2);
    put(44100, 4);
    put(44100 * 4, 4);
    put(4, 2);
    put(16, 2);
    out.write("data", 4);
    put(uint32_t(bytes), 4);
}

// Copies every planned file (audio tracks get a WAV header and are padded to whole blocks); false on abort.
bool copyAll(Project* p, const std::vector<Copy>& plan, std::vector<std::string>& created) {
    int64_t total = 0, done = 0;
    for (const Copy& c : plan) total += c.bytes;
    std::vector<char> buffer(256 * 1024);
    for (const Copy& c : plan) {
        std::ifstream in(c.from, std::ios::binary);
        in.seekg(c.fromAt);
        fs::create_directories(fs::path(c.to).parent_path());
        std::ofstream out(c.to, std::ios::binary);
        created.push_back(c.to);
        int64_t padded = c.toAt ? (c.bytes + BLOCK_AUDIO - 1) / BLOCK_AUDIO * BLOCK_AUDIO : c.bytes;
        if (c.toAt) writeWavHeader(out, padded);
        for (int64_t left = c.bytes; left > 0;) {
            in.read(buffer.data(), std::min<int64_t>(left, buffer.size()));
            out.write(buffer.data(), in.gcount());
            left -= in.gcount();
            done += in.gcount();
            if (in.gcount() == 0) break;
            if (!p->progress(PROJECTWRITE, total ? double(done) / total : 1.0)) return false;
        }
        for (int64_t i = c.bytes; i < padded; i++) out.put(0);
        p->written.push_back(c);
    }
    return true;
}

// Plans the audio tracks after the ones already on the disc; returns the blocks they take.
int64_t planAudio(Project* p, Disc* now, std::vector<Copy>& plan, std::string& toc) {
    int64_t blocks = 0;
    int n = int(now->tracks.size());
    for (const Track& t : p->disc->tracks) {
        // The pause before the first track of a disc is the standard lead-in, not a pregap.
        int64_t pregap = n == 0 ? 0 : t.pregap;
        char name[16];
        snprintf(name, sizeof name, "Track%02d.wav", ++n);
        Wav w = readWav(t.wav);
        Copy c;
        c.from = t.wav;
        c.to = (fs::path(now->drive->folder) / name).string();
        c.fromAt = w.offset;
        c.toAt = 44;
        c.bytes = w.bytes;
        plan.push_back(c);
        if (pregap > 0) toc += std::to_string(n) + " " + std::to_string(pregap) + "\n";
        blocks += pregap + t.length;
    }
    return blocks;
}

// Plans the composed files and folders under data/; returns the bytes they take.
int64_t planData(Project* p, const fs::path& data, std::vector<Copy>& plan) {
    int64_t bytes = 0;
    auto add = [&](const fs::path& from, const fs::path& to) {
        Copy c;
        c.from = from.string();
        c.to = to.string();
        c.bytes = int64_t(fs::file_size(from));
        plan.push_back(c);
        bytes += c.bytes;
    };
    for (auto& e : p->disc->entries) {
        fs::path to = onDisc(data, e.first);
        if (e.second.empty()) {
            fs::create_directories(to);
        } else if (fs::is_directory(e.second)) {
            for (auto& f : fs::recursive_directory_iterator(e.second)) {
                if (f.is_directory()) fs::create_directories(to / fs::relative(f.path(), e.second));
                else add(f.path(), to / fs::relative(f.path(), e.second));
            }
        } else {
            add(e.second, to);
        }
    }
    return bytes;
}

int write(Project* p) {
    if (!p->dest) return fail(NODESTDISC, "Write: no destination disc");
    Drive* drive = p->dest->drive;
    Disc* now = loadDisc(drive);
    if (!now) return fail(NODISCINDRIVE, "Write: no disc in " + peru::utf8(drive->name));
    if (!now->recordable() || now->closed)
        return fail(DISCNOTWRITABLE, "Write: the disc in " + peru::utf8(drive->name) + " is not writable");
    if (p->disc->trackCount() == 0 && p->disc->entries.empty()) return fail(NOTPREPARED, "Write: empty project");
    fs::path folder(drive->folder), data = folder / "data";
    bool hadData = fs::exists(data);
    std::vector<Copy> plan;
    std::string toc;
    int64_t bytes = p->kind == AUDIO ? planAudio(p, now, plan, toc) * BLOCK_DATA : planData(p, data, plan);
    if (bytes > now->capacity() - now->used()) {
        if (!hadData && p->kind == DATA) fs::remove_all(data);
        return fail(NOTENOUGHSPACEONDESTDISC, "Write: " + std::to_string(bytes) + " bytes do not fit");
    }
    log(std::string("Writing ") + (p->kind == AUDIO ? "audio CD" : "data disc") + " to " + peru::utf8(drive->name) +
        ": " + std::to_string(plan.size()) + " file(s), write mode " + std::to_string(p->writeMode) + ", speed " +
        std::to_string(p->speed) + (p->speedUnit == 2 ? " KB/s" : " X") +
        (p->kind == DATA ? std::string(", ") + udfNames[p->udf] : ""));
    p->written.clear();
    std::vector<std::string> created;
    if (!p->progress(PROJECTWRITE, 0.0) || !copyAll(p, plan, created)) {
        for (const std::string& f : created) fs::remove(f);
        if (!hadData && p->kind == DATA) fs::remove_all(data);
        p->written.clear();
        return fail(ABORTED, "Write: aborted by the caller");
    }
    if (!toc.empty()) std::ofstream(folder / "toc", std::ios::app) << toc;
    if (p->kind == DATA && !p->disc->title.empty()) std::ofstream(folder / "label") << peru::utf8(p->disc->title) << "\n";
    bool close = p->finalize == 1 || (p->finalize == 0 && p->kind == AUDIO);
    if (close) writeMedium(drive, now->medium, true);
    if (p->openTray) drive->open = true;
    p->progress(PROJECTWRITE, 1.0);
    log("Written" + std::string(close ? " and finalized" : ""));
    return ok();
}

int erase(Project* p) {
    if (!p->dest) return fail(NODESTDISC, "Erase: no destination disc");
    Drive* drive = p->dest->drive;
    Disc* now = loadDisc(drive);
    if (!now) return fail(NODISCINDRIVE, "Erase: no disc in " + peru::utf8(drive->name));
    if (!now->erasable())
        return fail(DISCNOTERASABLE, "Erase: the disc in " + peru::utf8(drive->name) + " is not erasable");
    if (!p->progress(PROJECTWRITE, 0.0)) return fail(ABORTED, "Erase: aborted by the caller");
    fs::path folder(drive->folder);
    for (const Track& t : now->tracks) fs::remove(t.wav);
    for (const char* name : {"toc", "cdtext", "label"}) fs::remove(folder / name);
    fs::remove_all(folder / "data");
    writeMedium(drive, now->medium, false);
    if (p->openTray) drive->open = true;
    p->progress(PROJECTWRITE, 1.0);
    log("Erased the disc in " + peru::utf8(drive->name));
    return ok();
}

bool sameBytes(const Copy& c) {
    std::ifstream a(c.from, std::ios::binary), b(c.to, std::ios::binary);
    a.seekg(c.fromAt);
    b.seekg(c.toAt);
    std::vector<char> x(64 * 1024), y(64 * 1024);
    for (int64_t left = c.bytes; left > 0;) {
        int64_t n = std::min<int64_t>(left, x.size());
        a.read(x.data(), n);
        b.read(y.data(), n);
        if (a.gcount() != n || b.gcount() != n || !std::equal(x.begin(), x.begin() + n, y.begin())) return false;
        left -= n;
    }
    return true;
}

}  // namespace

PERU_EXPORT void* ADAV_CreateAudioCDProject(void* adav) { return create(adav, AUDIO); }

PERU_EXPORT void* ADAV_CreateDataProject(void* adav) { return create(adav, DATA); }

PERU_EXPORT void* ADAV_CreateEraseProject(void* adav) { return create(adav, ERASE); }

PERU_EXPORT void* ADAV_ProjectGetVirtualDisc(void* h) {
    Project* p = as<Project>(h);
    return p ? static_cast<peru::Object*>(p->disc) : nullptr;
}

static int insertSegment(void* vdisc, const char16_t* uri, int32_t index, double pauseSeconds) {
    Disc* d = as<Disc>(vdisc);
    if (!d || d->drive) return fail(INVALIDPARAM, "InsertSegment: not a project's disc");
    Track t;
    t.wav = peru::uriToPath(peru::utf8(uri));
    Wav w = readWav(t.wav);
    if (!w.ok || w.channels != 2 || w.rate != 44100 || w.bits != 16)
        return fail(UNSUPPORTEDFORMAT, "InsertSegment: " + t.wav + " is not 44.1 kHz 16-bit stereo PCM WAV");
    t.length = (w.bytes + BLOCK_AUDIO - 1) / BLOCK_AUDIO;
    t.pregap = std::llround(pauseSeconds * 75);
    d->tracks.insert(d->tracks.begin() + std::max(0, std::min(index, int32_t(d->tracks.size()))), t);
    return ok();
}

PERU_EXPORT int32_t ADAV_DiscAudioInsertSegmentW(void* vdisc, const char16_t* uri, int32_t index) {
    return insertSegment(vdisc, uri, index, 0.0);
}

PERU_EXPORT int32_t ADAV_DiscAudioInsertSegmentW_withPause(void* vdisc, const char16_t* uri, int32_t index,
                                                          double pauseSeconds) {
    return insertSegment(vdisc, uri, index, pauseSeconds);
}

PERU_EXPORT int32_t ADAV_DiscDataCreateFolderW(void* vdisc, const char16_t* discPath) {
    Disc* d = as<Disc>(vdisc);
    if (!d || d->drive) return fail(INVALIDPARAM, "CreateFolder: not a project's disc");
    d->entries.push_back({peru::utf8(discPath), ""});
    return ok();
}

PERU_EXPORT int32_t ADAV_DiscDataAddFileW(void* vdisc, const char16_t* sourcePath, const char16_t* discPath) {
    Disc* d = as<Disc>(vdisc);
    if (!d || d->drive) return fail(INVALIDPARAM, "AddFile: not a project's disc");
    std::string source = peru::utf8(sourcePath);
    if (!fs::is_regular_file(source)) return fail(NOTFOUND, "AddFile: " + source + " not found");
    d->entries.push_back({peru::utf8(discPath), source});
    return ok();
}

PERU_EXPORT int32_t ADAV_DataProjectPrepareVideoTS(void* h, const char16_t* folder) {
    Project* p = as<Project>(h);
    if (!p || !p->disc) return fail(INVALIDPARAM, "PrepareVideoTS: not a data project");
    std::string source = peru::utf8(folder);
    if (!fs::is_directory(source)) return fail(NOTFOUND, "PrepareVideoTS: " + source + " not found");
    p->disc->entries.push_back({"/VIDEO_TS", source});
    return ok();
}

PERU_EXPORT int32_t ADAV_ProjectSetDestDisc(void* h, void* disc) {
    Project* p = as<Project>(h);
    Disc* d = as<Disc>(disc);
    if (!p || !d || !d->drive) return fail(NODESTDISC, "SetDestDisc: not a disc in a drive");
    p->dest = d;
    return ok();
}

PERU_EXPORT int32_t ADAV_ProjectSetWriteSpeed(void* h, double speed, int32_t unit) {
    Project* p = as<Project>(h);
    if (!p) return fail(INVALIDPARAM, "SetWriteSpeed: no project");
    p->speed = speed;
    p->speedUnit = unit;
    return ok();
}

PERU_EXPORT int32_t ADAV_ProjectGetWriteMode(void* h) {
    Project* p = as<Project>(h);
    return p ? p->writeMode : -1;
}

PERU_EXPORT int32_t ADAV_ProjectSetWriteMode(void* h, int32_t mode) {
    return mode < -1 || mode > 1 ? fail(INVALIDPARAM, "SetWriteMode: bad mode") : set(h, &Project::writeMode, mode);
}

PERU_EXPORT int32_t ADAV_ProjectSetType(void* h, int32_t type) { return set(h, &Project::type, type); }

PERU_EXPORT int32_t ADAV_ProjectGetUDFVersion(void* h) {
    Project* p = as<Project>(h);
    return p ? p->udf : 0;
}

PERU_EXPORT int32_t ADAV_ProjectSetUDFVersion(void* h, int32_t version) {
    bool known = version >= 0 && version <= 6 && *udfNames[version];
    return known ? set(h, &Project::udf, version) : fail(INVALIDPARAM, "SetUDFVersion: bad version");
}

PERU_EXPORT int32_t ADAV_ProjectSetProgressCallback(void* h, ProgressCb cb, void* context) {
    Project* p = as<Project>(h);
    if (!p) return fail(INVALIDPARAM, "SetProgressCallback: no project");
    p->callback = cb;
    p->context = context;
    return ok();
}

PERU_EXPORT int32_t ADAV_ProjectSetFinalizePolicy(void* h, int32_t policy) { return set(h, &Project::finalize, policy); }

PERU_EXPORT int32_t ADAV_ProjectSetWriteOpenTray(void* h, int32_t openTray) { return set(h, &Project::openTray, openTray); }

PERU_EXPORT int32_t ADAV_ProjectGetWriteOpenTray(void* h) {
    Project* p = as<Project>(h);
    return p && p->openTray ? 1 : 0;
}

PERU_EXPORT int32_t ADAV_ProjectWrite(void* h) {
    Project* p = as<Project>(h);
    if (!p) return fail(INVALIDPARAM, "Write: no project");
    return p->kind == ERASE ? erase(p) : write(p);
}

PERU_EXPORT int32_t ADAV_ProjectVerifyWrite(void* h) {
    Project* p = as<Project>(h);
    if (!p || p->written.empty()) return fail(PROJECTNOTWRITTEN, "Verify: nothing written");
    for (size_t i = 0; i < p->written.size(); i++) {
        if (!p->progress(PROJECTVERIFYWRITE, double(i) / p->written.size())) return fail(ABORTED, "Verify: aborted");
        if (!sameBytes(p->written[i])) return fail(DEVICE, "Verify: " + p->written[i].to + " differs from its source");
    }
    p->progress(PROJECTVERIFYWRITE, 1.0);
    log("Verified " + std::to_string(p->written.size()) + " file(s)");
    return ok();
}
