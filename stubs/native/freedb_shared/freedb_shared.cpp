// Stand-in for freedb_shared.dll: CDDB disc ids and query lines from a table of contents, and the
// info retriever that looks a disc up on the CDDB server named by FREEDB_SERVER (CDDB over HTTP).
#include "peru.h"

#include <unistd.h>

#include <cctype>
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <sstream>

using namespace peru;

namespace {

const int kLeadIn = 150;     // frames before the first track; CDDB offsets count from the disc start
const int kFramesPerSecond = 75;

enum LogLevel { kDebug = 0, kInfo = 1, kWarning = 2, kError = 3 };
enum State { kBegin = 0, kQuery = 1, kSelectResult = 2, kDiscDialog = 3, kRead = 4, kFinished = 5 };

typedef void (*LogCallback)(int level, const char16_t* component, const char16_t* text);
typedef std::map<std::string, long long> Fields;

std::string hex(uint32_t id) {
    char text[9];
    snprintf(text, sizeof(text), "%08x", id);
    return text;
}

std::vector<std::string> words(const std::string& line) {
    std::istringstream in(line);
    std::vector<std::string> out;
    for (std::string w; in >> w;) out.push_back(w);
    return out;
}

// Reads what DiscInfo::json writes: an object of numbers and booleans with one array of such objects.
class JsonReader {
public:
    explicit JsonReader(const std::string& text) : s(text) {}

    bool object(Fields& fields, std::vector<Fields>* list) {
        if (!eat('{')) return false;
        if (eat('}')) return true;
        do {
            std::string key;
            if (!name(key) || !eat(':')) return false;
            if (list && eat('[')) {
                if (eat(']')) continue;
                do {
                    list->emplace_back();
                    if (!object(list->back(), nullptr)) return false;
                } while (eat(','));
                if (!eat(']')) return false;
            } else if (!scalar(fields[key])) {
                return false;
            }
        } while (eat(','));
        return eat('}');
    }

    bool atEnd() {
        space();
        return i == s.size();
    }

private:
    void space() {
        while (i < s.size() && isspace((unsigned char)s[i])) i++;
    }

    bool eat(char c) {
        space();
        if (i >= s.size() || s[i] != c) return false;
        i++;
        return true;
    }

    bool name(std::string& out) {
        if (!eat('"')) return false;
        size_t end = s.find('"', i);
        if (end == std::string::npos) return false;
        out = s.substr(i, end - i);
        i = end + 1;
        return true;
    }

    bool scalar(long long& value) {
        space();
        for (const char* word : {"false", "true"}) {
            if (s.compare(i, strlen(word), word) == 0) {
                value = word[0] == 't';
                i += strlen(word);
                return true;
            }
        }
        char* end = nullptr;
        value = strtoll(s.c_str() + i, &end, 10);
        size_t used = size_t(end - (s.c_str() + i));
        i += used;
        return used > 0;
    }

    const std::string& s;
    size_t i = 0;
};

struct Track {
    int start, pregap, frames;
};

class DiscInfo : public Object {
public:
    std::vector<Track> tracks;
    uint32_t discId = 0;
    bool hiddenTrack = false;
    bool oldFormat = false;

    int endOffset() const { return tracks.empty() ? 0 : tracks.back().start + tracks.back().frames; }
    int lengthSeconds() const { return (endOffset() + kLeadIn) / kFramesPerSecond; }

    // CDDB offset of a track; the extended form counts a hidden first track from its pregap start.
    int offset(size_t i, bool ex) const {
        return tracks[i].start + kLeadIn - (ex && hiddenTrack && i == 0 ? tracks[0].pregap : 0);
    }

    void updateDiscId() {
        int sum = 0;
        for (size_t i = 0; i < tracks.size(); i++)
            for (int seconds = offset(i, false) / kFramesPerSecond; seconds > 0; seconds /= 10) sum += seconds % 10;
        int first = tracks.empty() ? 0 : offset(0, false) / kFramesPerSecond;
        discId = uint32_t(sum % 255) << 24 | uint32_t(lengthSeconds() - first) << 8 | uint32_t(tracks.size());
    }

    std::string query(bool ex) const {
        std::string line = "cddb query " + hex(discId) + " " + std::to_string(tracks.size());
        for (size_t i = 0; i < tracks.size(); i++) line += " " + std::to_string(offset(i, ex));
        return line + " " + std::to_string(lengthSeconds());
    }

    // Rebuilds the tracks from a query line; the pregaps it cannot tell stay 0.
    bool parseQuery(const std::string& line) {
        std::vector<std::string> w = words(line);
        if (w.size() < 5 || w[0] != "cddb" || w[1] != "query") return false;
        size_t count = strtoul(w[3].c_str(), nullptr, 10);
        if (w.size() != count + 5) return false;
        discId = uint32_t(strtoul(w[2].c_str(), nullptr, 16));
        std::vector<int> offsets;
        for (size_t i = 0; i <= count; i++) offsets.push_back(atoi(w[4 + i].c_str()));
        offsets.back() *= kFramesPerSecond;
        tracks.clear();
        for (size_t i = 0; i < count; i++) tracks.push_back({offsets[i] - kLeadIn, 0, offsets[i + 1] - offsets[i]});
        return true;
    }

    std::string json(bool pretty) const {
        std::string nl = pretty ? "\n  " : "", sp = pretty ? " " : "";
        std::string out = "{" + nl + "\"discId\":" + sp + std::to_string(discId) + "," + nl + "\"hasHiddenTrackInPregap\":" +
                          sp + (hiddenTrack ? "true" : "false") + "," + nl + "\"useOldQueryFormat\":" + sp +
                          (oldFormat ? "true" : "false") + "," + nl + "\"tracks\":" + sp + "[";
        for (size_t i = 0; i < tracks.size(); i++) {
            out += (i ? "," : "") + nl + sp + sp + "{\"start\":" + sp + std::to_string(tracks[i].start) + "," + sp +
                   "\"pregap\":" + sp + std::to_string(tracks[i].pregap) + "," + sp + "\"frames\":" + sp +
                   std::to_string(tracks[i].frames) + "}";
        }
        return out + nl + "]" + (pretty ? "\n" : "") + "}";
    }
};

class DiscDesc : public Object {
public:
    std::string category, title;
    uint32_t discId = 0;
};

class TrackInfo : public Object {
public:
    std::string title, artist, date, genre;
};

class CDInfo : public Object {
public:
    std::string title, artist, date, genre;
    std::vector<TrackInfo*> tracks;
    ~CDInfo() override {
        for (TrackInfo* t : tracks) t->release();
    }
};

// "Artist / Title" → both parts; without " / " only the title (the artist keeps what it had).
void splitTitle(const std::string& text, std::string& artist, std::string& title) {
    size_t slash = text.find(" / ");
    title = slash == std::string::npos ? text : text.substr(slash + 3);
    if (slash != std::string::npos) artist = text.substr(0, slash);
}

class Retriever : public Object {
public:
    Retriever(DiscInfo* info, const std::string& app, const std::string& version, LogCallback cb)
        : disc(info), callback(cb) {
        disc->addRef();
        char host[256] = "localhost";
        gethostname(host, sizeof(host) - 1);
        const char* user = getenv("USER");
        hello = urlEncode(user ? user : "user") + "+" + urlEncode(host) + "+" + urlEncode(app) + "+" + urlEncode(version);
    }

    ~Retriever() override {
        disc->release();
        for (Object* o : found) o->release();
        if (selected) selected->release();
        if (result) result->release();
    }

    // One step of the state machine; log lines go to the callback outside the lock.
    bool work() {
        bool finished = step();
        std::vector<std::pair<int, std::string>> lines;
        lines.swap(pending);
        for (const auto& line : lines)
            if (callback) callback(line.first, u"FreeDB", fromUtf8(line.second).c_str());
        return finished;
    }

    // May come from another thread while a step waits for the server: no log line here.
    void cancel() {
        std::lock_guard<std::mutex> guard(lock);
        if (state == kFinished) return;
        failed = true;
        error = "Cancelled";
        state = kFinished;
    }

    // The user's choice in the disc dialog; the next step reads it.
    void select(DiscDesc* desc) {
        std::lock_guard<std::mutex> guard(lock);
        if (desc) desc->addRef();
        if (selected) selected->release();
        selected = desc;
        if (desc && state == kDiscDialog) state = kRead;
    }

    bool autoSelect = false;
    std::mutex lock;
    State state = kBegin;
    bool failed = false;
    std::string error;
    std::vector<Object*> found;
    DiscDesc* selected = nullptr;
    CDInfo* result = nullptr;

private:
    bool step() {
        std::unique_lock<std::mutex> guard(lock);
        switch (state) {
        case kBegin:
            log(kInfo, "Looking up disc " + hex(disc->discId) + " (" + std::to_string(disc->tracks.size()) + " tracks)");
            state = kQuery;
            break;
        case kSelectResult:
            if (autoSelect) {
                selected = static_cast<DiscDesc*>(found[0]);
                selected->addRef();
            }
            state = autoSelect ? kRead : kDiscDialog;
            break;
        case kQuery:
        case kRead: {
            State from = state;
            std::string command = from == kQuery ? disc->query(!disc->oldFormat)
                                                 : "cddb read " + selected->category + " " + hex(selected->discId);
            guard.unlock();
            std::vector<std::string> lines;
            std::string failure = request(command, lines);
            guard.lock();
            if (state != from) break;  // cancelled meanwhile
            if (!failure.empty()) fail(failure);
            else if (from == kQuery) takeMatches(lines);
            else takeEntry(lines);
            break;
        }
        case kDiscDialog:  // waits for select()
        case kFinished:
            break;
        }
        return state == kFinished;
    }

    void log(int level, const std::string& text) { pending.emplace_back(level, text); }

    void fail(const std::string& text) {
        log(kError, text);
        failed = true;
        error = text;
        state = kFinished;
    }

    // Sends one CDDB command; an empty result means the answer's lines (up to the terminating ".") are in lines.
    std::string request(const std::string& command, std::vector<std::string>& lines) {
        const char* server = getenv("FREEDB_SERVER");
        if (!server || !*server) return "no CDDB server configured";
        std::string cmd = urlEncode(command);
        for (size_t p; (p = cmd.find("%20")) != std::string::npos;) cmd.replace(p, 3, "+");
        log(kDebug, "> " + command);
        HttpResponse response = httpRequest("GET", std::string(server) + "?cmd=" + cmd + "&hello=" + hello + "&proto=6");
        if (response.status == 0) return response.error;
        if (response.status != 200) return "CDDB server answered HTTP " + std::to_string(response.status);
        std::istringstream in(response.body);
        for (std::string line; std::getline(in, line) && line != "." && line != ".\r";) {
            if (!line.empty() && line.back() == '\r') line.pop_back();
            lines.push_back(line);
        }
        if (lines.empty()) return "empty answer from the CDDB server";
        log(kDebug, "< " + lines[0]);
        return std::string();
    }

    static DiscDesc* newDesc(const std::string& line) {
        std::vector<std::string> w = words(line);
        if (w.size() < 2) return nullptr;
        DiscDesc* desc = new DiscDesc();
        desc->category = w[0];
        desc->discId = uint32_t(strtoul(w[1].c_str(), nullptr, 16));
        size_t title = line.find(' ', line.find(' ') + 1);
        desc->title = title == std::string::npos ? std::string() : line.substr(title + 1);
        return desc;
    }

    // 200: one match; 210/211: a list of matches; anything else: no match or an error.
    void takeMatches(const std::vector<std::string>& lines) {
        int code = atoi(lines[0].c_str());
        std::vector<std::string> matches;
        if (code == 200 && lines[0].size() > 4) matches.push_back(lines[0].substr(4));
        if (code == 210 || code == 211) matches.assign(lines.begin() + 1, lines.end());
        for (const std::string& match : matches)
            if (DiscDesc* desc = newDesc(match)) found.push_back(desc);
        if (found.empty()) {
            fail(lines[0]);
            return;
        }
        log(kInfo, std::to_string(found.size()) + " match(es) found");
        if (found.size() == 1) {
            selected = static_cast<DiscDesc*>(found[0]);
            selected->addRef();
            state = kRead;
        } else {
            state = kSelectResult;
        }
    }

    // 210 + xmcd lines: DTITLE, DYEAR, DGENRE and TTITLEn (values split over several lines are joined).
    void takeEntry(const std::vector<std::string>& lines) {
        if (atoi(lines[0].c_str()) != 210) {
            fail(lines[0]);
            return;
        }
        std::map<std::string, std::string> values;
        for (size_t i = 1; i < lines.size(); i++) {
            size_t eq = lines[i].find('=');
            if (lines[i][0] != '#' && eq != std::string::npos) values[lines[i].substr(0, eq)] += lines[i].substr(eq + 1);
        }
        result = new CDInfo();
        result->artist = values["DTITLE"];
        splitTitle(values["DTITLE"], result->artist, result->title);
        result->date = values["DYEAR"];
        result->genre = values["DGENRE"].empty() ? selected->category : values["DGENRE"];
        for (int n = 0; values.count("TTITLE" + std::to_string(n)); n++) {
            TrackInfo* track = new TrackInfo();
            track->artist = result->artist;
            splitTitle(values["TTITLE" + std::to_string(n)], track->artist, track->title);
            track->date = result->date;
            track->genre = result->genre;
            result->tracks.push_back(track);
        }
        log(kInfo, "Read " + selected->category + " " + hex(selected->discId) + ": " + result->artist + " / " +
                       result->title);
        state = kFinished;
    }

    DiscInfo* disc;
    LogCallback callback;
    std::string hello;
    std::vector<std::pair<int, std::string>> pending;
};

void* proxyLog = nullptr;

template <class T> void* text(void* h, std::string T::*member) {
    T* o = as<T>(h);
    return o ? newString(o->*member) : nullptr;
}

}  // namespace

// Utils

PERU_EXPORT void FreeDB_setProxyLog(void* logManager) { proxyLog = logManager; }

// DiscInfo

PERU_EXPORT void* FreeDB_DiscInfo_Create(const char16_t* queryOld, const char16_t* queryEx) {
    DiscInfo* info = new DiscInfo();
    std::string old = utf8(queryOld), ex = utf8(queryEx);
    info->parseQuery(old.empty() ? ex : old);
    DiscInfo exInfo;
    if (!old.empty() && exInfo.parseQuery(ex) && !info->tracks.empty() && exInfo.tracks.size() == info->tracks.size() &&
        exInfo.tracks[0].start < info->tracks[0].start) {
        info->tracks[0].pregap = info->tracks[0].start - exInfo.tracks[0].start;
        info->hiddenTrack = true;
    }
    return static_cast<Object*>(info);
}

PERU_EXPORT void* FreeDB_DiscInfo_CreateFromJson(const char16_t* json) {
    std::string text = utf8(json);
    JsonReader reader(text);
    Fields fields;
    std::vector<Fields> tracks;
    if (!reader.object(fields, &tracks) || !reader.atEnd()) return nullptr;
    DiscInfo* info = new DiscInfo();
    info->discId = uint32_t(fields["discId"]);
    info->hiddenTrack = fields["hasHiddenTrackInPregap"] != 0;
    info->oldFormat = fields["useOldQueryFormat"] != 0;
    for (Fields& t : tracks) info->tracks.push_back({int(t["start"]), int(t["pregap"]), int(t["frames"])});
    return static_cast<Object*>(info);
}

PERU_EXPORT void FreeDB_DiscInfo_addTrack(void* h, int32_t startFrame, int32_t preGap, int32_t frames) {
    if (DiscInfo* d = as<DiscInfo>(h)) d->tracks.push_back({startFrame, preGap, frames});
}

PERU_EXPORT void FreeDB_DiscInfo_updateDiscID(void* h) {
    if (DiscInfo* d = as<DiscInfo>(h)) d->updateDiscId();
}

PERU_EXPORT void FreeDB_DiscInfo_setDiscID(void* h, uint32_t value) {
    if (DiscInfo* d = as<DiscInfo>(h)) d->discId = value;
}

PERU_EXPORT uint32_t FreeDB_DiscInfo_getDiscID(void* h) {
    DiscInfo* d = as<DiscInfo>(h);
    return d ? d->discId : 0;
}

PERU_EXPORT int32_t FreeDB_DiscInfo_getTrackCount(void* h) {
    DiscInfo* d = as<DiscInfo>(h);
    return d ? int32_t(d->tracks.size()) : 0;
}

static int32_t trackField(void* h, int32_t i, int Track::*field) {
    DiscInfo* d = as<DiscInfo>(h);
    return d && i >= 0 && size_t(i) < d->tracks.size() ? d->tracks[i].*field : 0;
}

PERU_EXPORT int32_t FreeDB_DiscInfo_getTrackStart(void* h, int32_t i) { return trackField(h, i, &Track::start); }
PERU_EXPORT int32_t FreeDB_DiscInfo_getTrackPregap(void* h, int32_t i) { return trackField(h, i, &Track::pregap); }
PERU_EXPORT int32_t FreeDB_DiscInfo_getTrackFrames(void* h, int32_t i) { return trackField(h, i, &Track::frames); }

PERU_EXPORT int32_t FreeDB_DiscInfo_getLastTrackEndOffset(void* h) {
    DiscInfo* d = as<DiscInfo>(h);
    return d ? d->endOffset() : 0;
}

PERU_EXPORT int32_t FreeDB_DiscInfo_getLengthSeconds(void* h) {
    DiscInfo* d = as<DiscInfo>(h);
    return d ? d->lengthSeconds() : 0;
}

PERU_EXPORT void FreeDB_DiscInfo_setHasHiddenTrackInPregap(void* h, int32_t value) {
    if (DiscInfo* d = as<DiscInfo>(h)) d->hiddenTrack = value != 0;
}

PERU_EXPORT int32_t FreeDB_DiscInfo_hasHiddenTrackInPregap(void* h) {
    DiscInfo* d = as<DiscInfo>(h);
    return d && d->hiddenTrack ? 1 : 0;
}

PERU_EXPORT void FreeDB_DiscInfo_setUseOldQueryFormat(void* h, int32_t value) {
    if (DiscInfo* d = as<DiscInfo>(h)) d->oldFormat = value != 0;
}

PERU_EXPORT int32_t FreeDB_DiscInfo_useOldQueryFormat(void* h) {
    DiscInfo* d = as<DiscInfo>(h);
    return d && d->oldFormat ? 1 : 0;
}

PERU_EXPORT void* FreeDB_DiscInfo_getQueryCommandOld(void* h) {
    DiscInfo* d = as<DiscInfo>(h);
    return d ? newString(d->query(false)) : nullptr;
}

PERU_EXPORT void* FreeDB_DiscInfo_getQueryCommandEx(void* h) {
    DiscInfo* d = as<DiscInfo>(h);
    return d ? newString(d->query(true)) : nullptr;
}

PERU_EXPORT void* FreeDB_DiscInfo_toJsonString(void* h, int32_t pretty) {
    DiscInfo* d = as<DiscInfo>(h);
    return d ? newString(d->json(pretty != 0)) : nullptr;
}

// InfoRetriever

PERU_EXPORT void* FreeDB_InfoRetriever_CreateObject(void* discInfo, const char16_t* appNameNoSpace,
                                                    const char16_t* appVersion, LogCallback callback) {
    DiscInfo* d = as<DiscInfo>(discInfo);
    return d ? static_cast<Object*>(new Retriever(d, utf8(appNameNoSpace), utf8(appVersion), callback)) : nullptr;
}

PERU_EXPORT void FreeDB_InfoRetriever_setAutoSelectResultIfPossible(void* h, int32_t value) {
    if (Retriever* r = as<Retriever>(h)) r->autoSelect = value != 0;
}

PERU_EXPORT int32_t FreeDB_InfoRetriever_getAutoSelectResultIfPossible(void* h) {
    Retriever* r = as<Retriever>(h);
    return r && r->autoSelect ? 1 : 0;
}

PERU_EXPORT int32_t FreeDB_InfoRetriever_work(void* h) {
    Retriever* r = as<Retriever>(h);
    return !r || r->work() ? 1 : 0;
}

PERU_EXPORT int32_t FreeDB_InfoRetriever_workAll(void* h) {
    Retriever* r = as<Retriever>(h);
    if (!r) return 1;
    while (!r->work()) {
        std::lock_guard<std::mutex> guard(r->lock);
        if (r->state == kDiscDialog) return 0;
    }
    return 1;
}

PERU_EXPORT void FreeDB_InfoRetriever_cancel(void* h) {
    if (Retriever* r = as<Retriever>(h)) r->cancel();
}

PERU_EXPORT int32_t FreeDB_InfoRetriever_getState(void* h) {
    Retriever* r = as<Retriever>(h);
    if (!r) return kFinished;
    std::lock_guard<std::mutex> guard(r->lock);
    return r->state;
}

PERU_EXPORT int32_t FreeDB_InfoRetriever_hasFinished(void* h) { return FreeDB_InfoRetriever_getState(h) == kFinished; }

PERU_EXPORT int32_t FreeDB_InfoRetriever_hasError(void* h) {
    Retriever* r = as<Retriever>(h);
    if (!r) return 0;
    std::lock_guard<std::mutex> guard(r->lock);
    return r->failed ? 1 : 0;
}

PERU_EXPORT void* FreeDB_InfoRetriever_getErrorDescription(void* h) {
    Retriever* r = as<Retriever>(h);
    if (!r) return nullptr;
    std::lock_guard<std::mutex> guard(r->lock);
    return r->failed ? newString(r->error) : nullptr;
}

PERU_EXPORT void* FreeDB_InfoRetriever_getAudioCDInfo(void* h) {
    Retriever* r = as<Retriever>(h);
    if (!r) return nullptr;
    std::lock_guard<std::mutex> guard(r->lock);
    if (r->result) r->result->addRef();
    return static_cast<Object*>(r->result);
}

PERU_EXPORT void* FreeDB_InfoRetriever_getFoundDiscs(void* h) {
    Retriever* r = as<Retriever>(h);
    if (!r) return nullptr;
    std::lock_guard<std::mutex> guard(r->lock);
    return newEnum(r->found);
}

PERU_EXPORT void FreeDB_InfoRetriever_setSelectedDisc(void* h, void* discDesc) {
    if (Retriever* r = as<Retriever>(h)) r->select(as<DiscDesc>(discDesc));
}

// DiscDesc

PERU_EXPORT void* FreeDB_DiscDesc_NextFromConstEnum(void* enumerator) {
    Enum* e = as<Enum>(enumerator);
    return e ? e->next() : nullptr;
}

PERU_EXPORT void* FreeDB_DiscDesc_GetCategory(void* h) { return text(h, &DiscDesc::category); }
PERU_EXPORT void* FreeDB_DiscDesc_GetTitle(void* h) { return text(h, &DiscDesc::title); }

PERU_EXPORT uint32_t FreeDB_DiscDesc_GetDiscID(void* h) {
    DiscDesc* d = as<DiscDesc>(h);
    return d ? d->discId : 0;
}

// AudioCDInfo

PERU_EXPORT void* FreeDB_AudioCDInfo_getTitle(void* h) { return text(h, &CDInfo::title); }
PERU_EXPORT void* FreeDB_AudioCDInfo_getDate(void* h) { return text(h, &CDInfo::date); }
PERU_EXPORT void* FreeDB_AudioCDInfo_getArtist(void* h) { return text(h, &CDInfo::artist); }
PERU_EXPORT void* FreeDB_AudioCDInfo_getGenre(void* h) { return text(h, &CDInfo::genre); }

PERU_EXPORT int32_t FreeDB_AudioCDInfo_getTrackInfoCount(void* h) {
    CDInfo* c = as<CDInfo>(h);
    return c ? int32_t(c->tracks.size()) : 0;
}

PERU_EXPORT void* FreeDB_AudioCDInfo_getTrackInfo(void* h, int32_t i) {
    CDInfo* c = as<CDInfo>(h);
    return c ? itemAt(c->tracks, i) : nullptr;
}

// AudioTrackInfo

PERU_EXPORT void* FreeDB_AudioTrackInfo_getTitle(void* h) { return text(h, &TrackInfo::title); }
PERU_EXPORT void* FreeDB_AudioTrackInfo_getDate(void* h) { return text(h, &TrackInfo::date); }
PERU_EXPORT void* FreeDB_AudioTrackInfo_getArtist(void* h) { return text(h, &TrackInfo::artist); }
PERU_EXPORT void* FreeDB_AudioTrackInfo_getGenre(void* h) { return text(h, &TrackInfo::genre); }
