// Stand-in for the maker's native Peru core: value stores (settings) kept in files, and their exports.
#include "peru.h"

#include <sys/stat.h>

#include <cstdlib>
#include <fstream>

namespace peru {

struct ValueStore::Data {
    std::string file;
    std::map<std::string, std::string> values;
    std::mutex lock;
    ~Data() { save(); }
    void save() {
        std::lock_guard<std::mutex> guard(lock);
        std::string dir = file.substr(0, file.rfind('/'));
        for (size_t i = 1; i <= dir.size(); i++)
            if (i == dir.size() || dir[i] == '/') mkdir(dir.substr(0, i).c_str(), 0755);
        std::ofstream out(file);
        for (const auto& v : values) out << escape(v.first) << '=' << escape(v.second) << '\n';
    }
    static std::string escape(const std::string& s) {
        std::string out;
        for (char c : s) {
            if (c == '\\') out += "\\\\";
            else if (c == '\n') out += "\\n";
            else if (c == '\r') out += "\\r";
            else if (c == '=') out += "\\e";
            else out += c;
        }
        return out;
    }
    static std::string unescape(const std::string& s) {
        std::string out;
        for (size_t i = 0; i < s.size(); i++) {
            if (s[i] != '\\' || i + 1 == s.size()) { out += s[i]; continue; }
            char c = s[++i];
            out += c == 'n' ? '\n' : c == 'r' ? '\r' : c == 'e' ? '=' : c;
        }
        return out;
    }
};

static std::mutex storesLock;
static std::map<std::string, std::weak_ptr<ValueStore::Data>> stores;

ValueStore* ValueStore::open(const std::string& uri) {
    static const std::string prefix = "registry:HKEY_CURRENT_USER/";
    if (uri.compare(0, prefix.size(), prefix) != 0 || uri.size() == prefix.size()) return nullptr;
    std::string name = uri.substr(prefix.size());
    for (char& c : name)
        if (c == '/' || c == ' ' || c == '\\') c = '_';
    const char* config = getenv("XDG_CONFIG_HOME");
    const char* home = getenv("HOME");
    std::string file = (config && *config ? std::string(config) : std::string(home ? home : "/tmp") + "/.config") +
                       "/peru-valuestores/" + name + ".ini";

    std::lock_guard<std::mutex> guard(storesLock);
    std::shared_ptr<Data> data = stores[file].lock();
    if (!data) {
        data = std::make_shared<Data>();
        data->file = file;
        std::ifstream in(file);
        std::string line;
        while (std::getline(in, line)) {
            size_t eq = line.find('=');
            if (eq != std::string::npos && eq > 0)
                data->values[Data::unescape(line.substr(0, eq))] = Data::unescape(line.substr(eq + 1));
        }
        stores[file] = data;
    }
    return new ValueStore(data, std::string());
}

ValueStore::~ValueStore() {}

ValueStore* ValueStore::subStore(const std::string& name) { return new ValueStore(data, prefix + name + "\\"); }

bool ValueStore::load(const std::string& name, std::string& value) {
    std::lock_guard<std::mutex> guard(data->lock);
    auto it = data->values.find(prefix + name);
    if (it == data->values.end()) return false;
    value = it->second;
    return true;
}

void ValueStore::store(const std::string& name, const std::string& value) {
    std::lock_guard<std::mutex> guard(data->lock);
    data->values[prefix + name] = value;
}

void ValueStore::flush() { data->save(); }

}  // namespace peru

using namespace peru;

PERU_EXPORT void* PERU_ValueStore_Create(const char16_t* uri) {
    return static_cast<Object*>(ValueStore::open(utf8(uri)));
}

PERU_EXPORT void* PERU_ValueStore_OpenSubStore(void* store, const char16_t* name) {
    ValueStore* vs = as<ValueStore>(store);
    return vs ? static_cast<Object*>(vs->subStore(utf8(name))) : nullptr;
}

PERU_EXPORT void* PERU_ValueStore_Load(void* store, const char16_t* name) {
    ValueStore* vs = as<ValueStore>(store);
    std::string value;
    return vs && vs->load(utf8(name), value) ? newString(value) : nullptr;
}

PERU_EXPORT void PERU_ValueStore_Store(void* store, const char16_t* name, const char16_t* value) {
    ValueStore* vs = as<ValueStore>(store);
    if (vs) vs->store(utf8(name), utf8(value));
}

PERU_EXPORT void PERU_ValueStore_Flush(void* store) {
    ValueStore* vs = as<ValueStore>(store);
    if (vs) vs->flush();
}
