/* Stand-in for the native configuration editor library ecfg.dll, written from its callers in
   src/eConfigEditor.cs: an HTTP server on 127.0.0.1 that shows the default transaction's
   configuration, the transactions, and the conversions between configurations (XML) and
   policies (JSON, passed base64). An empty root path stands for the library's own folder. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <arpa/inet.h>
#include <microhttpd.h>
#include <libxml/parser.h>
#include <libxml/tree.h>
#include <cJSON.h>

#define PRODUCT_PREFIX "solveren.local.products."
#define XML_OPTIONS (XML_PARSE_NOBLANKS | XML_PARSE_NONET)

enum { StartOk, StartErrorNotInitialized };
enum { MergeOk, MergeInsufficientBuffer, MergeError };

static const char *modules[] = { "endpoint", "endpoint_mac", "efsw", "emsx" };
static const char base64[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
static struct MHD_Daemon *server;
static char *root;
static int initialized, running;
static xmlDocPtr *transactions;
static uint64_t count;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static char *encode(const char *text)
{
    size_t n = strlen(text), i, j = 0;
    const unsigned char *s = (const unsigned char *)text;
    char *out = malloc(4 * ((n + 2) / 3) + 1);
    for (i = 0; i < n; i += 3)
    {
        uint32_t v = s[i] << 16 | (i + 1 < n ? s[i + 1] << 8 : 0) | (i + 2 < n ? s[i + 2] : 0);
        out[j++] = base64[v >> 18 & 63];
        out[j++] = base64[v >> 12 & 63];
        out[j++] = i + 1 < n ? base64[v >> 6 & 63] : '=';
        out[j++] = i + 2 < n ? base64[v & 63] : '=';
    }
    out[j] = 0;
    return out;
}

static char *decode(const char *text)
{
    size_t n = strlen(text), i, j = 0;
    uint32_t v = 0;
    int bits = 0;
    char *out;
    if (n % 4)
        return NULL;
    out = malloc(n / 4 * 3 + 1);
    for (i = 0; i < n && text[i] != '='; i++)
    {
        const char *digit = strchr(base64, text[i]);
        if (!text[i] || !digit)
        {
            free(out);
            return NULL;
        }
        v = v << 6 | (uint32_t)(digit - base64);
        bits += 6;
        if (bits >= 8)
        {
            bits -= 8;
            out[j++] = v >> bits & 255;
        }
    }
    out[j] = 0;
    return out;
}

static int known(const char *product)
{
    size_t i;
    if (!running || !product)
        return 0;
    if (!strncmp(product, PRODUCT_PREFIX, strlen(PRODUCT_PREFIX)))
        product += strlen(PRODUCT_PREFIX);
    for (i = 0; i < sizeof modules / sizeof *modules; i++)
        if (!strcmp(product, modules[i]))
            return 1;
    return 0;
}

/* A policy as plain JSON or as base64: an object with an array of children. */
static cJSON *parse_policy(const char *text)
{
    char *plain = text && *text != '{' ? decode(text) : NULL;
    cJSON *policy = cJSON_Parse(plain ? plain : text);
    free(plain);
    if (policy && !cJSON_IsArray(cJSON_GetObjectItem(policy, "children")))
    {
        cJSON_Delete(policy);
        policy = NULL;
    }
    return policy;
}

static xmlDocPtr new_configuration(void)
{
    xmlDocPtr doc = xmlNewDoc(BAD_CAST "1.0");
    xmlDocSetRootElement(doc, xmlNewNode(NULL, BAD_CAST "SOLVEREN"));
    return doc;
}

static xmlNodePtr to_xml(xmlNodePtr parent, const char *name, cJSON *value)
{
    char index[24];
    char *number = NULL;
    int i = 0;
    cJSON *child;
    xmlNodePtr node = xmlNewChild(parent, NULL, BAD_CAST (cJSON_IsObject(value) || cJSON_IsArray(value) ? "ITEM" : "NODE"), NULL);
    xmlNewProp(node, BAD_CAST "NAME", BAD_CAST name);
    if (cJSON_IsObject(value) || cJSON_IsArray(value))
    {
        if (cJSON_IsArray(value))
            xmlNewProp(node, BAD_CAST "TYPE", BAD_CAST "array");
        cJSON_ArrayForEach(child, value)
        {
            snprintf(index, sizeof index, "%d", i++);
            to_xml(node, cJSON_IsArray(value) ? index : child->string, child);
        }
        return node;
    }
    if (cJSON_IsNumber(value))
        number = cJSON_PrintUnformatted(value);
    xmlNewProp(node, BAD_CAST "TYPE", BAD_CAST (number ? "number" : cJSON_IsBool(value) ? "bool" : "string"));
    xmlNewProp(node, BAD_CAST "VALUE", BAD_CAST (number ? number : cJSON_IsBool(value) ? (cJSON_IsTrue(value) ? "true" : "false")
        : cJSON_IsString(value) ? value->valuestring : ""));
    free(number);
    return node;
}

static xmlNodePtr find(xmlNodePtr parent, const char *name)
{
    xmlNodePtr node;
    for (node = parent->children; node; node = node->next)
    {
        xmlChar *value = xmlGetProp(node, BAD_CAST "NAME");
        int found = value && !strcmp((char *)value, name);
        xmlFree(value);
        if (found)
            return node;
    }
    return NULL;
}

/* Applies an object's members under parent: objects merge into objects, any other value
   replaces what stands at its name. */
static void apply(xmlNodePtr parent, cJSON *object)
{
    cJSON *member;
    cJSON_ArrayForEach(member, object)
    {
        xmlNodePtr old = find(parent, member->string);
        xmlChar *type = old ? xmlGetProp(old, BAD_CAST "TYPE") : NULL;
        if (old && cJSON_IsObject(member) && !xmlStrcmp(old->name, BAD_CAST "ITEM") && !type)
            apply(old, member);
        else
        {
            xmlNodePtr node = to_xml(parent, member->string, member);
            if (old)
                xmlFreeNode(xmlReplaceNode(old, node));
        }
        xmlFree(type);
    }
}

static cJSON *to_json(xmlNodePtr node)
{
    xmlChar *type = xmlGetProp(node, BAD_CAST "TYPE");
    const char *kind = type ? (const char *)type : "";
    cJSON *json;
    xmlNodePtr child;
    if (!xmlStrcmp(node->name, BAD_CAST "NODE"))
    {
        xmlChar *value = xmlGetProp(node, BAD_CAST "VALUE");
        const char *text = value ? (const char *)value : "";
        json = !strcmp(kind, "number") ? cJSON_CreateNumber(strtod(text, NULL))
            : !strcmp(kind, "bool") ? cJSON_CreateBool(!strcmp(text, "true")) : cJSON_CreateString(text);
        xmlFree(value);
    }
    else
    {
        json = !strcmp(kind, "array") ? cJSON_CreateArray() : cJSON_CreateObject();
        for (child = node->children; child; child = child->next)
        {
            xmlChar *name = child->type == XML_ELEMENT_NODE ? xmlGetProp(child, BAD_CAST "NAME") : NULL;
            if (name && cJSON_IsArray(json))
                cJSON_AddItemToArray(json, to_json(child));
            else if (name)
                cJSON_AddItemToObject(json, (char *)name, to_json(child));
            xmlFree(name);
        }
    }
    xmlFree(type);
    return json;
}

static char *dump(uint64_t transaction)
{
    char *text = NULL;
    pthread_mutex_lock(&lock);
    if (transaction < count)
    {
        xmlBufferPtr buffer = xmlBufferCreate();
        xmlNodeDump(buffer, transactions[transaction], xmlDocGetRootElement(transactions[transaction]), 0, 1);
        text = strdup((const char *)xmlBufferContent(buffer));
        xmlBufferFree(buffer);
    }
    pthread_mutex_unlock(&lock);
    return text;
}

static enum MHD_Result answer(void *context, struct MHD_Connection *connection, const char *url, const char *method,
    const char *version, const char *data, size_t *size, void **state)
{
    struct MHD_Response *response;
    enum MHD_Result result;
    char *page = NULL, *configuration, *c;
    size_t length;
    FILE *out = open_memstream(&page, &length);
    int found = !strcmp(url, "/");
    if (found)
    {
        fputs("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>SOLVEREN Configuration Editor</title></head>\n"
            "<body><h1>SOLVEREN Configuration Editor</h1><pre>", out);
        configuration = dump(0);
        for (c = configuration; c && *c; c++)
            fputs(*c == '<' ? "&lt;" : *c == '>' ? "&gt;" : *c == '&' ? "&amp;" : *c == '"' ? "&quot;" : (char[]){ *c, 0 }, out);
        free(configuration);
        fputs("</pre></body></html>\n", out);
    }
    else
        fputs("Not found\n", out);
    fclose(out);
    response = MHD_create_response_from_buffer(length, page, MHD_RESPMEM_MUST_FREE);
    MHD_add_response_header(response, "Content-Type", found ? "text/html; charset=utf-8" : "text/plain");
    result = MHD_queue_response(connection, found ? MHD_HTTP_OK : MHD_HTTP_NOT_FOUND, response);
    MHD_destroy_response(response);
    return result;
}

int Initialize(const char *rootPath, uint16_t port, void *httpCallback, void *httpContext)
{
    struct sockaddr_in address = { 0 };
    Dl_info self;
    if (port)
    {
        address.sin_family = AF_INET;
        address.sin_port = htons(port);
        address.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
        server = MHD_start_daemon(MHD_USE_INTERNAL_POLLING_THREAD, port, NULL, NULL, answer, NULL,
            MHD_OPTION_SOCK_ADDR, &address, MHD_OPTION_END);
        if (!server)
            return 0;
    }
    if (rootPath && *rootPath)
        root = strdup(rootPath);
    else if (dladdr((void *)Initialize, &self) && strrchr(self.dli_fname, '/'))
        root = strndup(self.dli_fname, strrchr(self.dli_fname, '/') - self.dli_fname);
    else
        root = strdup(".");
    transactions = malloc(sizeof *transactions);
    transactions[0] = new_configuration();
    count = 1;
    initialized = 1;
    return 1;
}

void Deinitialize(void)
{
    if (server)
        MHD_stop_daemon(server);
    server = NULL;
    pthread_mutex_lock(&lock);
    while (count)
        xmlFreeDoc(transactions[--count]);
    free(transactions);
    transactions = NULL;
    pthread_mutex_unlock(&lock);
    free(root);
    root = NULL;
    initialized = running = 0;
}

int Update(void *callbacks, int *errorCode)
{
    char path[4096];
    void *updater;
    int (*check)(void);
    int code;
    if (!initialized)
        return 0;
    running = 0;
    snprintf(path, sizeof path, "%s/updater.dll", root);
    if (!(updater = dlopen(path, RTLD_NOW)))
        return 0;
    check = (int (*)(void))dlsym(updater, "CheckForUpdates");
    code = check ? check() : -1;
    dlclose(updater);
    if (errorCode)
        *errorCode = code;
    return code == 0;
}

int Start(void)
{
    if (!initialized)
        return StartErrorNotInitialized;
    running = 1;
    return StartOk;
}

void Stop(int force)
{
    running = 0;
}

char *Export(uint64_t transaction)
{
    return dump(transaction);
}

void Free(void *data)
{
    free(data);
}

int Import(uint64_t transaction, const uint16_t *xml)
{
    size_t n = 0;
    xmlDocPtr doc;
    while (xml && xml[n])
        n++;
    doc = xml ? xmlReadMemory((const char *)xml, (int)(n * 2), NULL, "UTF-16LE", XML_OPTIONS | XML_PARSE_IGNORE_ENC) : NULL;
    if (!doc)
        return 0;
    pthread_mutex_lock(&lock);
    if (transaction < count)
    {
        xmlFreeDoc(transactions[transaction]);
        transactions[transaction] = doc;
        doc = NULL;
    }
    pthread_mutex_unlock(&lock);
    xmlFreeDoc(doc);
    return !doc;
}

char *ConvertConfigToPolicy(const char *product, const char *xml)
{
    xmlDocPtr doc = known(product) && xml ? xmlReadMemory(xml, (int)strlen(xml), NULL, NULL, XML_OPTIONS) : NULL;
    cJSON *policy, *header, *child;
    char *data, *text, *result;
    uint32_t id = 2166136261u;
    if (!doc)
        return NULL;
    policy = cJSON_CreateObject();
    child = cJSON_CreateObject();
    cJSON_AddNumberToObject(child, "id", 0);
    cJSON_AddStringToObject(child, "operation", "add");
    cJSON_AddItemToObject(child, "data", to_json(xmlDocGetRootElement(doc)));
    cJSON_AddObjectToObject(child, "settings");
    xmlFreeDoc(doc);
    data = cJSON_PrintUnformatted(child);
    for (text = data; *text; text++)
        id = (id ^ (unsigned char)*text) * 16777619u;
    free(data);
    header = cJSON_AddObjectToObject(policy, "header");
    cJSON_AddNumberToObject(header, "id", id);
    cJSON_AddNumberToObject(header, "releaseTag", 0);
    cJSON_AddItemToArray(cJSON_AddArrayToObject(policy, "children"), child);
    text = cJSON_Print(policy);
    result = encode(text);
    free(text);
    cJSON_Delete(policy);
    return result;
}

uint64_t CreateTransactionFromPolicy(const char *product, const char *text)
{
    cJSON *policy = known(product) ? parse_policy(text) : NULL, *child;
    xmlDocPtr doc;
    uint64_t id;
    if (!policy)
        return 0;
    doc = new_configuration();
    cJSON_ArrayForEach(child, cJSON_GetObjectItem(policy, "children"))
    {
        cJSON *operation = cJSON_GetObjectItem(child, "operation"), *data = cJSON_GetObjectItem(child, "data");
        if (cJSON_IsString(operation) && !strcmp(operation->valuestring, "add") && cJSON_IsObject(data))
            apply(xmlDocGetRootElement(doc), data);
    }
    cJSON_Delete(policy);
    pthread_mutex_lock(&lock);
    transactions = realloc(transactions, (count + 1) * sizeof *transactions);
    transactions[count] = doc;
    id = count++;
    pthread_mutex_unlock(&lock);
    return id;
}

int MergePolicies(const char *policy1, const char *policy2, char *buffer, intptr_t *size)
{
    cJSON *first = parse_policy(policy1), *second = parse_policy(policy2), *children, *child;
    char *text, *result = NULL;
    int id = 0, status = MergeError;
    if (first && second && size)
    {
        children = cJSON_GetObjectItem(first, "children");
        while ((child = cJSON_DetachItemFromArray(cJSON_GetObjectItem(second, "children"), 0)))
            cJSON_AddItemToArray(children, child);
        cJSON_ArrayForEach(child, children)
        {
            cJSON_DeleteItemFromObject(child, "id");
            cJSON_AddNumberToObject(child, "id", id++);
        }
        text = cJSON_Print(first);
        result = encode(text);
        free(text);
        status = MergeOk;
        if (!buffer || *size < (intptr_t)strlen(result) + 1)
        {
            *size = strlen(result) + 1;
            status = MergeInsufficientBuffer;
        }
        else
            strcpy(buffer, result);
    }
    free(result);
    cJSON_Delete(first);
    cJSON_Delete(second);
    return status;
}
