// Stand-in for the native cuesheet_shared.dll: cue sheets (FILE entries with TRACKs), read from and written to .cue files.
#include "peru.h"

#include <cmath>
#include <cstdio>
#include <filesystem>
#include <fstream>
#include <sstream>

using namespace peru;
namespace fs = std::filesystem;

namespace {

// Text fields: empty means unset.
struct TrackFields {
    std::vector<double> indexes;  // position = INDEX number; < 0: not set
    double sourceStart = 0;
    std::u16string title, album, performer, genre, date, songwriter;
};

struct Track : Object, TrackFields {};

struct File : Object {
    ~File() override { for (Track* t : tracks) t->release(); }
    std::vector<Track*> tracks;
    std::u16string uri, discId, ean, cdTextFile;
};

struct Sheet : Object {
    ~Sheet() override { for (File* f : files) f->release(); }
    std::vector<File*> files;
    std::u16string uri, album, artist, writer;
};

constexpr size_t unlimited = std::u16string::npos;

void* text(const std::u16string& s) { return s.empty() ? nullptr : newString(s); }

void* handle(Object* o) { return o; }

// "file:///a%20b" or "/a b" → "file:///a%20b"; other URIs stay as they are.
std::u16string canonical(const std::string& uri) {
    std::string path = uriToPath(uri);
    return fromUtf8(path.empty() ? uri : pathToUri(path));
}

File* newFile(const std::string& uri) {
    File* f = new File;
    f->uri = canonical(uri);
    return f;
}

std::string absolute(const char16_t* path) { return fs::absolute(utf8(path)).lexically_normal().string(); }

// A bad index appends.
template <class T> int32_t insertAt(std::vector<T*>& list, int32_t i, void* item) {
    T* o = as<T>(item);
    if (!o) return 0;
    o->addRef();
    list.insert(i >= 0 && size_t(i) <= list.size() ? list.begin() + i : list.end(), o);
    return 1;
}

template <class T> void* append(std::vector<T*>& list, T* o) {
    list.push_back(o);
    o->addRef();
    return handle(o);
}

void setIndex(Track* t, size_t i, double seconds) {
    if (i >= t->indexes.size()) t->indexes.resize(i + 1, -1);
    t->indexes[i] = seconds;
}

std::string trim(const std::string& s) {
    size_t a = s.find_first_not_of(" \t"), b = s.find_last_not_of(" \t");
    return a == std::string::npos ? std::string() : s.substr(a, b - a + 1);
}

// A command's argument: the text between the first and the last quote, else all of it.
std::string unquote(const std::string& s) {
    size_t a = s.find('"'), b = s.rfind('"');
    return a != std::string::npos && b > a ? s.substr(a + 1, b - a - 1) : trim(s);
}

std::string upper(std::string s) {
    for (char& c : s) c = char(toupper((unsigned char)c));
    return s;
}

// mm:ss:ff, 75 frames a second.
double parseTime(const std::string& s) {
    int m = 0, sec = 0, f = 0;
    sscanf(s.c_str(), "%d:%d:%d", &m, &sec, &f);
    return m * 60 + sec + f / 75.0;
}

std::string formatTime(double seconds) {
    long long frames = llround(seconds * 75);
    char buf[32];
    snprintf(buf, sizeof buf, "%02lld:%02lld:%02lld", frames / 4500, frames / 75 % 60, frames % 75);
    return buf;
}

Sheet* parse(const std::string& path, bool splitIndexes) {
    std::ifstream in(path, std::ios::binary);
    if (!in) return nullptr;
    Sheet* sheet = new Sheet;
    sheet->uri = fromUtf8(pathToUri(path));
    File* file = nullptr;    // the FILE block read, or the entry that sheet-level fields wait in
    bool opened = false;     // a FILE line has opened `file`
    Track* track = nullptr;
    std::u16string genre, date;  // sheet-level REM GENRE/DATE, given to the tracks that follow
    auto entry = [&]() {
        if (!file) {
            file = new File;
            sheet->files.push_back(file);
        }
        return file;
    };
    std::string line;
    while (std::getline(in, line)) {
        if (line.compare(0, 3, "\xEF\xBB\xBF") == 0) line.erase(0, 3);
        if (!line.empty() && line.back() == '\r') line.pop_back();
        std::istringstream words(line);
        std::string key, rest;
        words >> key;
        std::getline(words, rest);
        key = upper(key);
        if (key == "REM") {
            std::istringstream remWords(rest);
            remWords >> key;
            std::getline(remWords, rest);
            key = "REM " + upper(key);
        }
        std::string arg = unquote(rest);
        std::u16string value = fromUtf8(arg);
        if (key == "FILE") {
            if (rest.find('"') == std::string::npos) arg = trim(arg.substr(0, arg.find_last_of(" \t")));
            for (char& c : arg) if (c == '\\') c = '/';
            fs::path p = arg;
            if (p.is_relative()) p = fs::path(path).parent_path() / p;
            if (opened) file = nullptr;
            entry()->uri = fromUtf8(pathToUri(p.lexically_normal().string()));
            opened = true;
            track = nullptr;
        } else if (key == "TRACK") {
            track = new Track;
            track->genre = genre;
            track->date = date;
            entry()->tracks.push_back(track);
        } else if (key == "INDEX" && track) {
            std::istringstream idx(rest);
            int number = 0;
            std::string time;
            idx >> number >> time;
            if (splitIndexes && number >= 2) {
                Track* part = new Track;
                static_cast<TrackFields&>(*part) = *track;
                part->indexes.clear();
                setIndex(part, 1, parseTime(time));
                entry()->tracks.push_back(part);
            } else if (number >= 0) {
                setIndex(track, number, parseTime(time));
            }
        } else if (key == "TITLE") {
            (track ? track->title : sheet->album) = value;
        } else if (key == "PERFORMER") {
            (track ? track->performer : sheet->artist) = value;
        } else if (key == "SONGWRITER") {
            (track ? track->songwriter : sheet->writer) = value;
        } else if (key == "REM GENRE") {
            (track ? track->genre : genre) = value;
        } else if (key == "REM DATE") {
            (track ? track->date : date) = value;
        } else if (key == "REM ALBUM" && track) {
            track->album = value;
        } else if (key == "REM SOURCESTART" && track) {
            std::istringstream(arg) >> track->sourceStart;
        } else if (key == "REM DISCID") {
            entry()->discId = value;
        } else if (key == "CATALOG") {
            entry()->ean = value;
        } else if (key == "CDTEXTFILE") {
            entry()->cdTextFile = value;
        }
    }
    return sheet;
}

void field(std::ostream& out, const char* command, const std::u16string& value, bool quote = true) {
    if (value.empty()) return;
    out << command << (quote ? " \"" : " ") << utf8(value) << (quote ? "\"" : "") << "\r\n";
}

void fileFields(std::ostream& out, File* f, const std::string& indent) {
    field(out, (indent + "REM DISCID").c_str(), f->discId, false);
    field(out, (indent + "CATALOG").c_str(), f->ean, false);
    field(out, (indent + "CDTEXTFILE").c_str(), f->cdTextFile);
}

std::string fileType(const std::string& path) {
    std::string ext = upper(fs::path(path).extension().string());
    if (ext == ".MP3") return "MP3";
    if (ext == ".AIF" || ext == ".AIFF") return "AIFF";
    return "WAVE";
}

// The first FILE's disc fields go at the top, where CUE has them; later FILEs carry their own after their FILE line.
bool save(Sheet* sheet, const std::string& path, bool relative) {
    std::ostringstream out;
    out.precision(15);
    if (!sheet->files.empty()) fileFields(out, sheet->files[0], "");
    field(out, "PERFORMER", sheet->artist);
    field(out, "SONGWRITER", sheet->writer);
    field(out, "TITLE", sheet->album);
    int number = 0;
    for (File* f : sheet->files) {
        std::string name = uriToPath(utf8(f->uri));
        if (name.empty()) name = utf8(f->uri);
        else if (relative) name = fs::path(name).lexically_relative(fs::path(path).parent_path()).string();
        out << "FILE \"" << name << "\" " << fileType(name) << "\r\n";
        if (f != sheet->files[0]) fileFields(out, f, "  ");
        for (Track* t : f->tracks) {
            char head[32];
            snprintf(head, sizeof head, "  TRACK %02d AUDIO\r\n", ++number);
            out << head;
            field(out, "    TITLE", t->title);
            field(out, "    PERFORMER", t->performer);
            field(out, "    SONGWRITER", t->songwriter);
            field(out, "    REM ALBUM", t->album);
            field(out, "    REM GENRE", t->genre);
            field(out, "    REM DATE", t->date, false);
            if (t->sourceStart != 0) out << "    REM SOURCESTART " << t->sourceStart << "\r\n";
            for (size_t i = 0; i < t->indexes.size(); i++) {
                if (t->indexes[i] < 0) continue;
                char index[48];
                snprintf(index, sizeof index, "    INDEX %02d %s\r\n", int(i), formatTime(t->indexes[i]).c_str());
                out << index;
            }
        }
    }
    std::ofstream file(path, std::ios::binary);
    file << out.str();
    file.close();
    if (!file) return false;
    sheet->uri = fromUtf8(pathToUri(path));
    return true;
}

}  // namespace

#define CUE_TEXT(Kind, Type, Name, member, limit) \
    PERU_EXPORT void* cuesheet_shared_##Kind##_get##Name(void* h) { \
        Type* o = as<Type>(h); \
        return o ? text(o->member) : nullptr; \
    } \
    PERU_EXPORT int32_t cuesheet_shared_##Kind##_set##Name(void* h, const char16_t* value) { \
        Type* o = as<Type>(h); \
        if (!o) return 0; \
        o->member = u16(value).substr(0, limit); \
        return 1; \
    }

// add<Item>Object, insert<Item>ObjectAt (a bad index appends), get<Item>Count, get<Item>.
#define CUE_LIST(Kind, Type, Item, member) \
    PERU_EXPORT int32_t cuesheet_shared_##Kind##_add##Item##Object(void* h, void* item) { \
        Type* o = as<Type>(h); \
        return o ? insertAt(o->member, -1, item) : 0; \
    } \
    PERU_EXPORT int32_t cuesheet_shared_##Kind##_insert##Item##ObjectAt(void* h, int32_t i, void* item) { \
        Type* o = as<Type>(h); \
        return o ? insertAt(o->member, i, item) : 0; \
    } \
    PERU_EXPORT int32_t cuesheet_shared_##Kind##_get##Item##Count(void* h) { \
        Type* o = as<Type>(h); \
        return o ? int32_t(o->member.size()) : 0; \
    } \
    PERU_EXPORT void* cuesheet_shared_##Kind##_get##Item(void* h, int32_t i) { \
        Type* o = as<Type>(h); \
        return o ? itemAt(o->member, i) : nullptr; \
    }

// CueSheet: the whole sheet (C# CueSheetFile).

PERU_EXPORT void* cuesheet_shared_createCueSheet() { return handle(new Sheet); }

PERU_EXPORT void* cuesheet_shared_loadCueSheet(const char16_t* uri) {
    std::string path = uriToPath(utf8(uri));
    return path.empty() ? nullptr : handle(parse(path, false));
}

PERU_EXPORT void* cuesheet_shared_CueSheet_getUri(void* h) {
    Sheet* s = as<Sheet>(h);
    return s ? text(s->uri) : nullptr;
}

PERU_EXPORT void* cuesheet_shared_CueSheet_addFile(void* h, const char16_t* uri) {
    Sheet* s = as<Sheet>(h);
    if (!s) return nullptr;
    return append(s->files, newFile(utf8(uri)));
}

PERU_EXPORT void* cuesheet_shared_CueSheet_addFileByNativePath(void* h, const char16_t* path) {
    Sheet* s = as<Sheet>(h);
    if (!s) return nullptr;
    return append(s->files, newFile(absolute(path)));
}

CUE_LIST(CueSheet, Sheet, File, files)
CUE_TEXT(CueSheet, Sheet, Album, album, unlimited)
CUE_TEXT(CueSheet, Sheet, AlbumArtist, artist, 80)
CUE_TEXT(CueSheet, Sheet, AlbumWriter, writer, 80)

// Replaces the content; a sheet that cannot be read stays as it was.
PERU_EXPORT int32_t cuesheet_shared_CueSheet_load(void* h, const char16_t* uri, int32_t splitIndexes) {
    Sheet* s = as<Sheet>(h);
    std::string path = uriToPath(utf8(uri));
    Sheet* read = s && !path.empty() ? parse(path, splitIndexes != 0) : nullptr;
    if (!read) return 0;
    std::swap(s->files, read->files);
    std::swap(s->uri, read->uri);
    std::swap(s->album, read->album);
    std::swap(s->artist, read->artist);
    std::swap(s->writer, read->writer);
    read->release();
    return 1;
}

PERU_EXPORT int32_t cuesheet_shared_CueSheet_save(void* h, const char16_t* uri, int32_t relative) {
    Sheet* s = as<Sheet>(h);
    std::string path = uriToPath(utf8(uri));
    return s && !path.empty() && save(s, path, relative != 0) ? 1 : 0;
}

// CueSheetFile: one FILE block (C# CueSheetFileEntry).

PERU_EXPORT void* cuesheet_shared_CueSheetFile_create() { return handle(new File); }

PERU_EXPORT void* cuesheet_shared_CueSheetFile_createFromUri(const char16_t* uri) { return handle(newFile(utf8(uri))); }

PERU_EXPORT void* cuesheet_shared_CueSheetFile_createWithPath(const char16_t* path) { return handle(newFile(absolute(path))); }

PERU_EXPORT void* cuesheet_shared_CueSheetFile_addTrack(void* h) {
    File* f = as<File>(h);
    return f ? append(f->tracks, new Track) : nullptr;
}

CUE_LIST(CueSheetFile, File, Track, tracks)

PERU_EXPORT void* cuesheet_shared_CueSheetFile_getUri(void* h) {
    File* f = as<File>(h);
    return f ? text(f->uri) : nullptr;
}

PERU_EXPORT int32_t cuesheet_shared_CueSheetFile_setUri(void* h, const char16_t* uri) {
    File* f = as<File>(h);
    if (!f) return 0;
    f->uri = canonical(utf8(uri));
    return 1;
}

CUE_TEXT(CueSheetFile, File, DiscId, discId, unlimited)
CUE_TEXT(CueSheetFile, File, EAN, ean, unlimited)
CUE_TEXT(CueSheetFile, File, CdTextFile, cdTextFile, unlimited)

// CueSheetTrack: one TRACK with its INDEX points (seconds into the FILE).

PERU_EXPORT void* cuesheet_shared_CueSheetTrack_create() { return handle(new Track); }

PERU_EXPORT int32_t cuesheet_shared_CueSheetTrack_getIndexCount(void* h) {
    Track* t = as<Track>(h);
    return t ? int32_t(t->indexes.size()) : 0;
}

// -1 for an index not set.
PERU_EXPORT double cuesheet_shared_CueSheetTrack_getIndex(void* h, int32_t i) {
    Track* t = as<Track>(h);
    return t && i >= 0 && size_t(i) < t->indexes.size() ? t->indexes[i] : -1;
}

PERU_EXPORT int32_t cuesheet_shared_CueSheetTrack_setIndex(void* h, int32_t i, double seconds) {
    Track* t = as<Track>(h);
    if (!t || i < 0) return 0;
    setIndex(t, i, seconds);
    return 1;
}

PERU_EXPORT double cuesheet_shared_CueSheetTrack_getSourceStartTime(void* h) {
    Track* t = as<Track>(h);
    return t ? t->sourceStart : 0;
}

PERU_EXPORT int32_t cuesheet_shared_CueSheetTrack_setSourceStartTime(void* h, double seconds) {
    Track* t = as<Track>(h);
    if (!t) return 0;
    t->sourceStart = seconds;
    return 1;
}

CUE_TEXT(CueSheetTrack, Track, Title, title, unlimited)
CUE_TEXT(CueSheetTrack, Track, Album, album, unlimited)
CUE_TEXT(CueSheetTrack, Track, Performer, performer, unlimited)
CUE_TEXT(CueSheetTrack, Track, Genre, genre, unlimited)
CUE_TEXT(CueSheetTrack, Track, Date, date, unlimited)
CUE_TEXT(CueSheetTrack, Track, Songwriter, songwriter, unlimited)
