// Stand-in for the maker's portal.dll: reads the JSON answers of the web services.
#include "portal.h"

#include <cmath>
#include <cstdlib>
#include <cstring>

using namespace portal;

namespace {

struct Reader {
    const std::string& s;
    size_t pos = 0;

    void space() {
        while (pos < s.size() && isspace((unsigned char)s[pos])) pos++;
    }

    bool take(char c) {
        space();
        if (pos < s.size() && s[pos] == c) {
            pos++;
            return true;
        }
        return false;
    }

    bool string(std::string& out) {
        if (!take('"')) return false;
        std::u16string text;
        std::string run;  // UTF-8 bytes since the last escape
        while (pos < s.size() && s[pos] != '"') {
            char c = s[pos++];
            if (c != '\\') {
                run += c;
                continue;
            }
            text += peru::fromUtf8(run);
            run.clear();
            if (pos >= s.size()) return false;
            char e = s[pos++];
            switch (e) {
                case 'n': text += u'\n'; break;
                case 't': text += u'\t'; break;
                case 'r': text += u'\r'; break;
                case 'b': text += u'\b'; break;
                case 'f': text += u'\f'; break;
                case 'u':
                    if (pos + 4 > s.size()) return false;
                    text += char16_t(std::stoul(s.substr(pos, 4), nullptr, 16));
                    pos += 4;
                    break;
                default: text += char16_t(e);
            }
        }
        text += peru::fromUtf8(run);
        out = peru::utf8(text);
        return take('"');
    }

    bool value(Json& v) {
        space();
        if (pos >= s.size()) return false;
        char c = s[pos];
        if (c == '{') {
            v.type = Json::Type::Object;
            pos++;
            if (take('}')) return true;
            do {
                std::string key;
                Json item;
                if (!string(key) || !take(':') || !value(item)) return false;
                v.fields.emplace_back(key, item);
            } while (take(','));
            return take('}');
        }
        if (c == '[') {
            v.type = Json::Type::Array;
            pos++;
            if (take(']')) return true;
            do {
                Json item;
                if (!value(item)) return false;
                v.items.push_back(item);
            } while (take(','));
            return take(']');
        }
        if (c == '"') {
            v.type = Json::Type::String;
            return string(v.text);
        }
        for (const char* word : {"true", "false", "null"}) {
            if (s.compare(pos, strlen(word), word) == 0) {
                pos += strlen(word);
                v.type = *word == 'n' ? Json::Type::Null : Json::Type::Bool;
                v.number = *word == 't';
                return true;
            }
        }
        char* end;
        v.number = strtod(s.c_str() + pos, &end);
        if (end == s.c_str() + pos) return false;
        v.type = Json::Type::Number;
        pos = size_t(end - s.c_str());
        return true;
    }
};

}  // namespace

namespace portal {

const Json& Json::operator[](const std::string& key) const {
    static const Json none;
    for (const auto& field : fields)
        if (field.first == key) return field.second;
    return none;
}

std::string Json::str() const { return type == Type::Number ? std::to_string(integer()) : text; }

int64_t Json::integer() const { return type == Type::Number ? int64_t(std::llround(number)) : atoll(text.c_str()); }

bool requestJson(const std::string& method, const std::string& url, Json& answer, const Form* form) {
    peru::HttpResponse response = send(method, url, form);
    if (response.status == 0) return false;
    Reader reader{response.body};
    if (response.status / 100 != 2 || !reader.value(answer)) {
        setError(REQUEST_FAILED, method + " " + url + ": " + std::to_string(response.status) + " " + response.body);
        return false;
    }
    return true;
}

}  // namespace portal
