// Stand-in for the maker's analytics_shared.dll: sessions, screen views and events are appended as lines to the
// file named by ANALYTICS_LOG (nothing is sent anywhere); the device id is kept in the value store given.
#include "peru.h"

#include <cstdio>
#include <cstdlib>
#include <ctime>
#include <fstream>
#include <random>
#include <sstream>

using namespace peru;

namespace {

struct ParamsMap : Object {
    std::map<std::string, std::string> params;
};

struct Analytics : Object {
    std::mutex lock;
    bool running = false;
    std::string key, version, deviceId;
};

// Tabs and line breaks would split a log line or field.
std::string field(const std::string& name, const std::string& value) {
    std::string out = "\t" + name + "=";
    for (char c : value) out += (c == '\t' || c == '\n' || c == '\r') ? ' ' : c;
    return out;
}

// One line: time, kind, the session's key, version and device id, then the call's own fields.
void writeLine(const Analytics& a, const char* kind, const std::string& rest = std::string()) {
    const char* file = getenv("ANALYTICS_LOG");
    if (!file || !*file) return;
    char stamp[32];
    time_t now = time(nullptr);
    struct tm utc;
    strftime(stamp, sizeof stamp, "%Y-%m-%dT%H:%M:%SZ", gmtime_r(&now, &utc));
    std::ofstream(file, std::ios::app) << stamp << '\t' << kind << field("key", a.key) << field("version", a.version)
                                        << field("device", a.deviceId) << rest << '\n';
}

std::string newDeviceId() {
    std::random_device random;
    char id[40];
    snprintf(id, sizeof id, "%08x-%04x-4%03x-%04x-%04x%08x", random(), random() & 0xFFFF, random() & 0xFFF,
             (random() & 0x3FFF) | 0x8000, random() & 0xFFFF, random());
    return id;
}

// The id stored under "AnalyticsDeviceId<ending>", created there when missing; a session-only id without a store.
std::string deviceId(ValueStore* store, const char16_t* ending) {
    if (!store) return newDeviceId();
    std::string name = "AnalyticsDeviceId" + utf8(ending), id;
    if (!store->load(name, id) || id.empty()) {
        id = newDeviceId();
        store->store(name, id);
        store->flush();
    }
    return id;
}

int start(void* handle, const char16_t* key, const char16_t* version, ValueStore* store, const char16_t* ending) {
    Analytics* a = as<Analytics>(handle);
    if (!a) return 0;
    std::lock_guard<std::mutex> guard(a->lock);
    a->key = utf8(key);
    a->version = utf8(version);
    a->deviceId = deviceId(store, ending);
    a->running = true;
    writeLine(*a, "session-start");
    return 1;
}

int record(void* handle, const char* kind, const char16_t* name, const char16_t* screen, void* paramsMap,
           const std::string& figures = std::string()) {
    Analytics* a = as<Analytics>(handle);
    if (!a) return 0;
    std::lock_guard<std::mutex> guard(a->lock);
    if (!a->running) return 0;
    std::string rest = field("name", utf8(name)) + (screen ? field("screen", utf8(screen)) : "") + figures;
    if (ParamsMap* map = as<ParamsMap>(paramsMap))
        for (const auto& p : map->params) rest += field("PARAM_" + p.first, p.second);
    writeLine(*a, kind, rest);
    return 1;
}

}  // namespace

PERU_EXPORT void* ANALYTICS_CreateObject(void* /*logManager: no log ABI is agreed*/) {
    return static_cast<Object*>(new Analytics());
}

PERU_EXPORT int ANALYTICS_startSession(void* handle, const char16_t* key, const char16_t* version,
                                       const char16_t* valueStoreUri, const char16_t* ending) {
    ValueStore* store = ValueStore::open(utf8(valueStoreUri));
    int result = start(handle, key, version, store, ending);
    if (store) store->release();
    return result;
}

PERU_EXPORT int ANALYTICS_startSessionByValueStore(void* handle, const char16_t* key, const char16_t* version,
                                                   void* valueStore, const char16_t* ending) {
    return start(handle, key, version, as<ValueStore>(valueStore), ending);
}

PERU_EXPORT int ANALYTICS_isSessionRunning(void* handle) {
    Analytics* a = as<Analytics>(handle);
    if (!a) return 0;
    std::lock_guard<std::mutex> guard(a->lock);
    return a->running ? 1 : 0;
}

// Called twice at exit (explicitly, then from Dispose): only a running session is ended and logged.
PERU_EXPORT int ANALYTICS_endSession(void* handle) {
    Analytics* a = as<Analytics>(handle);
    if (!a) return 0;
    std::lock_guard<std::mutex> guard(a->lock);
    if (!a->running) return 0;
    a->running = false;
    writeLine(*a, "session-end");
    return 1;
}

PERU_EXPORT int ANALYTICS_recordScreenView(void* handle, const char16_t* screen, void* paramsMap) {
    return record(handle, "screen", screen, nullptr, paramsMap);
}

PERU_EXPORT int ANALYTICS_recordEvent(void* handle, const char16_t* eventName, const char16_t* screen, void* paramsMap,
                                      int count, double amount) {
    std::ostringstream figures;  // "1.5" whatever the process locale
    figures.imbue(std::locale::classic());
    figures << field("count", std::to_string(count)) << field("amount", "") << amount;
    return record(handle, "event", eventName, screen, paramsMap, figures.str());
}

PERU_EXPORT void* ANALYTICS_CreateParamsMap() {
    return static_cast<Object*>(new ParamsMap());
}

PERU_EXPORT void ANALYTICS_AddParamToMap(void* map, const char16_t* name, const char16_t* value) {
    if (ParamsMap* m = as<ParamsMap>(map)) m->params[utf8(name)] = utf8(value);
}
