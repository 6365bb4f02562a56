/*
 * Stand-in for the vendor's native licensing library rmsw (rmsw.dll on Windows), which these
 * machines lack. Built as librmsw.so by src/Wechoid2020/Wechoid2020.csproj. It holds only the
 * four functions that MyNativeMethods declares, and reads the real values of this Linux machine.
 * Each function returns 0 on success and -1 on failure.
 */
#include <glob.h>
#include <ifaddrs.h>
#include <linux/if_packet.h>
#include <net/if.h>
#include <stdio.h>
#include <string.h>
#include <sys/statvfs.h>
#include <unistd.h>

#define VLS_LOCK_DISK_ID 0x4
#define VLS_LOCK_HOSTNAME 0x8
#define VLS_LOCK_ETHERNET 0x10
#define VLS_LOCK_HD_SERIAL 0x800
#define VLS_LOCK_CPU_INFO 0x1000
#define VLS_LOCK_UUID 0x2000
#define VALUE_SIZE 256

static const unsigned int criteria[] = {VLS_LOCK_DISK_ID, VLS_LOCK_HOSTNAME, VLS_LOCK_ETHERNET,
                                        VLS_LOCK_HD_SERIAL, VLS_LOCK_CPU_INFO, VLS_LOCK_UUID};
#define CRITERIA_COUNT (sizeof(criteria) / sizeof(criteria[0]))
static char values[CRITERIA_COUNT][VALUE_SIZE];

/* First line of a file, without its end of line; 0 when it can't be read or is empty. */
static int read_line(const char *path, char *out)
{
    FILE *file = fopen(path, "r");
    if (!file)
        return 0;
    if (!fgets(out, VALUE_SIZE, file))
        out[0] = 0;
    fclose(file);
    out[strcspn(out, "\r\n")] = 0;
    return out[0] != 0;
}

static void read_disk_id(char *out)
{
    struct statvfs st;
    if (statvfs("/", &st) == 0 && st.f_fsid != 0)
        snprintf(out, VALUE_SIZE, "%lX", (unsigned long) st.f_fsid);
}

static void read_ethernet(char *out)
{
    struct ifaddrs *list, *ifa;
    if (getifaddrs(&list) != 0)
        return;
    for (ifa = list; ifa && !out[0]; ifa = ifa->ifa_next)
    {
        if (!ifa->ifa_addr || ifa->ifa_addr->sa_family != AF_PACKET || (ifa->ifa_flags & IFF_LOOPBACK))
            continue;
        struct sockaddr_ll *ll = (struct sockaddr_ll *) ifa->ifa_addr;
        if (ll->sll_halen == 6)
            snprintf(out, VALUE_SIZE, "%02X:%02X:%02X:%02X:%02X:%02X", ll->sll_addr[0], ll->sll_addr[1],
                     ll->sll_addr[2], ll->sll_addr[3], ll->sll_addr[4], ll->sll_addr[5]);
    }
    freeifaddrs(list);
}

static void read_hd_serial(char *out)
{
    glob_t found;
    if (glob("/sys/block/*/device/serial", 0, NULL, &found) != 0)
        return;
    for (size_t i = 0; i < found.gl_pathc && !read_line(found.gl_pathv[i], out); i++)
        ;
    globfree(&found);
}

/* x86 names the processor in "model name", ARM only by its "CPU part". */
static void read_cpu_info(char *out)
{
    char line[VALUE_SIZE];
    FILE *file = fopen("/proc/cpuinfo", "r");
    if (!file)
        return;
    while (!out[0] && fgets(line, sizeof line, file))
    {
        char *colon = strchr(line, ':');
        if (colon && (strncmp(line, "model name", 10) == 0 || strncmp(line, "CPU part", 8) == 0))
        {
            colon += strspn(colon + 1, " \t") + 1;
            colon[strcspn(colon, "\r\n")] = 0;
            snprintf(out, VALUE_SIZE, "%s", colon);
        }
    }
    fclose(file);
}

static int index_of(unsigned int selector)
{
    for (int i = 0; i < (int) CRITERIA_COUNT; i++)
        if (criteria[i] == selector)
            return i;
    return -1;
}

static int put(const char *text, char *buffer, int size)
{
    if (size <= 0)
        return -1;
    buffer[0] = 0;
    if (!text[0] || (int) strlen(text) >= size)
        return -1;
    strcpy(buffer, text);
    return 0;
}

int initialize_machine_id(void)
{
    memset(values, 0, sizeof values);
    read_disk_id(values[index_of(VLS_LOCK_DISK_ID)]);
    gethostname(values[index_of(VLS_LOCK_HOSTNAME)], VALUE_SIZE - 1);
    read_ethernet(values[index_of(VLS_LOCK_ETHERNET)]);
    read_hd_serial(values[index_of(VLS_LOCK_HD_SERIAL)]);
    read_cpu_info(values[index_of(VLS_LOCK_CPU_INFO)]);
    if (!read_line("/sys/class/dmi/id/product_uuid", values[index_of(VLS_LOCK_UUID)]))
        read_line("/etc/machine-id", values[index_of(VLS_LOCK_UUID)]);
    return 0;
}

int get_machine_id_value(unsigned int lock_selector, char *buffer, int size)
{
    int i = index_of(lock_selector);
    return put(i < 0 ? "" : values[i], buffer, size);
}

/* The lock code is the 32-bit FNV-1a hash of the values that could be read, in bit order. */
int get_machine_lock_code(unsigned int lock_selector_in, unsigned int *lock_selector_out, char *buffer, int size)
{
    unsigned int hash = 2166136261u;
    char code[9];
    *lock_selector_out = 0;
    for (int i = 0; i < (int) CRITERIA_COUNT; i++)
    {
        if (!(lock_selector_in & criteria[i]) || !values[i][0])
            continue;
        *lock_selector_out |= criteria[i];
        for (const char *c = values[i]; ; c++)
        {
            hash = (hash ^ (unsigned char) *c) * 16777619u;
            if (!*c)
                break;
        }
    }
    snprintf(code, sizeof code, "%08X", hash);
    return put(*lock_selector_out ? code : "", buffer, size);
}

int is_virtual_machine(int *result)
{
    static const char *dmi_files[] = {"/sys/class/dmi/id/sys_vendor", "/sys/class/dmi/id/product_name"};
    static const char *hypervisors[] = {"QEMU", "KVM", "VMware", "VirtualBox", "Xen", "Virtual Machine", "Bochs",
                                        "Parallels"};
    char line[4096];
    FILE *file = fopen("/proc/cpuinfo", "r");
    *result = read_line("/sys/hypervisor/type", line);
    while (file && !*result && fgets(line, sizeof line, file))
        *result = strncmp(line, "flags", 5) == 0 && strstr(line, " hypervisor") != NULL;
    if (file)
        fclose(file);
    for (size_t f = 0; f < 2 && !*result; f++)
        if (read_line(dmi_files[f], line))
            for (size_t i = 0; i < sizeof hypervisors / sizeof hypervisors[0]; i++)
                *result |= strstr(line, hypervisors[i]) != NULL;
    return 0;
}
