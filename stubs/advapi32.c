/* Stand-in for the Windows service control manager (advapi32.dll) on machines without one.
   The services are kept in a plain text table, named by the SERVICE_TABLE environment variable,
   one service a line:
     name|state|start type|account|executable|accepts pause and continue|process id
   state is Stopped, Running or Paused; start type is Boot, System, Auto, Demand or Disabled;
   the pause flag is yes or no. Every call reads the table and writes its changes back.
   Strings come in as UTF-16; the strings it writes into the caller's buffers are 8-bit, as Mono
   reads them on Linux. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

#define MAX_SERVICES 64
#define SERVICE_WIN32_OWN_PROCESS 0x10
#define SERVICE_STOPPED 1
#define SERVICE_RUNNING 4
#define SERVICE_PAUSED 7
#define SERVICE_DISABLED 4
#define SERVICE_NO_CHANGE 0xFFFFFFFF
#define SC_MANAGER_LOCK 8
#define SERVICE_CHANGE_CONFIG 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_MORE_DATA 234
#define ERROR_INVALID_SERVICE_CONTROL 1052
#define ERROR_SERVICE_DATABASE_LOCKED 1055
#define ERROR_SERVICE_ALREADY_RUNNING 1056
#define ERROR_SERVICE_DISABLED 1058
#define ERROR_SERVICE_DOES_NOT_EXIST 1060
#define ERROR_SERVICE_NOT_ACTIVE 1062
#define ERROR_INVALID_SERVICE_LOCK 1071

typedef uint16_t WCHAR;
void SetLastError(unsigned int code);

typedef struct { char name[128]; int state; int start; char account[128]; char exe[512]; int pausable; int pid; } service;
typedef struct { int access; char name[128]; } handle;
typedef struct { int type, state, accepted, exit_code, specific_exit_code, check_point, wait_hint; } service_status;
typedef struct { service_status status; int process_id, flags; } service_status_process;
typedef struct { int type, start, error_control; char *binary_path, *load_order_group; int tag;
	char *dependencies, *start_name, *display_name; } query_service_config;
typedef struct { char *name, *display_name; service_status status; } enum_service_status;

static const char *states[] = { "", "Stopped", "StartPending", "StopPending", "Running", "ContinuePending", "PausePending", "Paused" };
static const char *start_types[] = { "Boot", "System", "Auto", "Demand", "Disabled" };
static int database_locked;

static int fail(unsigned int code)
{
	SetLastError(code);
	return 0;
}

static int word_index(const char **words, int count, const char *word)
{
	int i;
	for (i = 0; i < count; i++)
		if (strcmp(words[i], word) == 0)
			return i;
	return 0;
}

static void narrow(const WCHAR *text, char *out, size_t size)
{
	size_t n = 0;
	for (; text != NULL && *text != 0 && n + 1 < size; text++)
		out[n++] = *text < 0x80 ? (char)*text : '?';
	out[n] = 0;
}

static int load(service *table)
{
	const char *path = getenv("SERVICE_TABLE");
	FILE *f = path != NULL ? fopen(path, "r") : NULL;
	char line[1024];
	int n = 0;
	if (f == NULL)
		return 0;
	while (n < MAX_SERVICES && fgets(line, sizeof line, f) != NULL)
	{
		char *field[7], *rest = line;
		int i;
		line[strcspn(line, "\r\n")] = 0;
		for (i = 0; i < 7 && rest != NULL; i++)
			field[i] = strsep(&rest, "|");
		if (i < 7)
			continue;
		service *s = &table[n++];
		snprintf(s->name, sizeof s->name, "%s", field[0]);
		s->state = word_index(states, 8, field[1]);
		s->start = word_index(start_types, 5, field[2]);
		snprintf(s->account, sizeof s->account, "%s", field[3]);
		snprintf(s->exe, sizeof s->exe, "%s", field[4]);
		s->pausable = strcmp(field[5], "yes") == 0;
		s->pid = atoi(field[6]);
	}
	fclose(f);
	return n;
}

static void save(const service *table, int n)
{
	FILE *f = fopen(getenv("SERVICE_TABLE"), "w");
	int i;
	for (i = 0; f != NULL && i < n; i++)
		fprintf(f, "%s|%s|%s|%s|%s|%s|%d\n", table[i].name, states[table[i].state], start_types[table[i].start],
			table[i].account, table[i].exe, table[i].pausable ? "yes" : "no", table[i].pid);
	if (f != NULL)
		fclose(f);
}

static service *find(service *table, int n, const char *name)
{
	int i;
	for (i = 0; i < n; i++)
		if (strcasecmp(table[i].name, name) == 0)
			return &table[i];
	return NULL;
}

/* The service a handle names, read afresh from the table. */
static service *open_table(const handle *h, service *table, int *n)
{
	service *s;
	*n = load(table);
	s = find(table, *n, h->name);
	if (s == NULL)
		fail(ERROR_SERVICE_DOES_NOT_EXIST);
	return s;
}

static void fill_status(const service *s, service_status *status)
{
	int active = s->state == SERVICE_RUNNING || s->state == SERVICE_PAUSED;
	memset(status, 0, sizeof *status);
	status->type = SERVICE_WIN32_OWN_PROCESS;
	status->state = s->state;
	status->accepted = active ? 1 | (s->pausable ? 2 : 0) : 0;
}

/* Each start gives a process id that this process has not given before, nor an earlier one. */
static int new_process_id(void)
{
	static int starts;
	return getpid() % 20000 * 100000 + ++starts % 100000;
}

void *OpenSCManagerW(const WCHAR *machine_name, const WCHAR *database_name, int access)
{
	handle *h = calloc(1, sizeof *h);
	h->access = access;
	return h;
}

void *OpenServiceW(handle *manager, const WCHAR *service_name, int access)
{
	service table[MAX_SERVICES], *s;
	char name[128];
	handle *h;
	narrow(service_name, name, sizeof name);
	s = find(table, load(table), name);
	if (s == NULL)
	{
		fail(ERROR_SERVICE_DOES_NOT_EXIST);
		return NULL;
	}
	h = calloc(1, sizeof *h);
	h->access = access;
	strcpy(h->name, s->name);
	return h;
}

int CloseServiceHandle(handle *h)
{
	free(h);
	return 1;
}

int QueryServiceStatusEx(handle *h, int info_level, unsigned char *buffer, int size, int *needed)
{
	service table[MAX_SERVICES], *s;
	service_status_process status = { { 0 } };
	int n;
	*needed = sizeof status;
	if ((s = open_table(h, table, &n)) == NULL)
		return 0;
	if (size < (int)sizeof status)
		return fail(ERROR_INSUFFICIENT_BUFFER);
	fill_status(s, &status.status);
	status.process_id = s->pid;
	memcpy(buffer, &status, sizeof status);
	return 1;
}

int QueryServiceConfigW(handle *h, unsigned char *buffer, int size, int *needed)
{
	service table[MAX_SERVICES], *s;
	query_service_config *config = (query_service_config *)buffer;
	char *p;
	int n;
	if ((s = open_table(h, table, &n)) == NULL)
		return 0;
	/* The record, then its strings: path, empty group, empty dependency list, account, display name. */
	*needed = sizeof *config + strlen(s->exe) + 1 + 1 + 2 + strlen(s->account) + 1 + strlen(s->name) + 1;
	if (size < *needed)
		return fail(ERROR_INSUFFICIENT_BUFFER);
	memset(config, 0, sizeof *config);
	config->type = SERVICE_WIN32_OWN_PROCESS;
	config->start = s->start;
	config->error_control = 1;
	p = (char *)(config + 1);
	config->binary_path = p;
	p = stpcpy(p, s->exe) + 1;
	config->load_order_group = p;
	*p++ = 0;
	config->dependencies = p;
	*p++ = 0;
	*p++ = 0;
	config->start_name = p;
	p = stpcpy(p, s->account) + 1;
	config->display_name = p;
	strcpy(p, s->name);
	return 1;
}

int ChangeServiceConfigW(handle *h, unsigned int type, unsigned int start, unsigned int error_control,
	const WCHAR *binary_path, const WCHAR *load_order_group, int *tag, const WCHAR *dependencies,
	const WCHAR *start_name, const WCHAR *password, const WCHAR *display_name)
{
	service table[MAX_SERVICES], *s;
	int n;
	if ((s = open_table(h, table, &n)) == NULL)
		return 0;
	if (!(h->access & SERVICE_CHANGE_CONFIG))
		return fail(ERROR_ACCESS_DENIED);
	if (start != SERVICE_NO_CHANGE && start > SERVICE_DISABLED)
		return fail(ERROR_INVALID_PARAMETER);
	if (start != SERVICE_NO_CHANGE)
		s->start = start;
	if (binary_path != NULL)
		narrow(binary_path, s->exe, sizeof s->exe);
	if (start_name != NULL)
		narrow(start_name, s->account, sizeof s->account);
	save(table, n);
	return 1;
}

void *LockServiceDatabase(handle *manager)
{
	if (!(manager->access & SC_MANAGER_LOCK) || database_locked)
	{
		fail(database_locked ? ERROR_SERVICE_DATABASE_LOCKED : ERROR_ACCESS_DENIED);
		return NULL;
	}
	database_locked = 1;
	return &database_locked;
}

int UnlockServiceDatabase(void *lock)
{
	if (lock != &database_locked || !database_locked)
		return fail(ERROR_INVALID_SERVICE_LOCK);
	database_locked = 0;
	return 1;
}

int StartServiceW(handle *h, int argc, const WCHAR **argv)
{
	service table[MAX_SERVICES], *s;
	int n;
	if ((s = open_table(h, table, &n)) == NULL)
		return 0;
	if (s->start == SERVICE_DISABLED)
		return fail(ERROR_SERVICE_DISABLED);
	if (s->state != SERVICE_STOPPED)
		return fail(ERROR_SERVICE_ALREADY_RUNNING);
	s->state = SERVICE_RUNNING;
	s->pid = new_process_id();
	save(table, n);
	return 1;
}

/* Stop (1), pause (2), continue (3), and the service's own codes 128 to 255. */
int ControlService(handle *h, int control, service_status *status)
{
	service table[MAX_SERVICES], *s;
	int n;
	if ((s = open_table(h, table, &n)) == NULL)
		return 0;
	if (s->state == SERVICE_STOPPED)
		return fail(ERROR_SERVICE_NOT_ACTIVE);
	if (control == 1)
	{
		s->state = SERVICE_STOPPED;
		s->pid = 0;
	}
	else if (control == 2 || control == 3)
	{
		if (!s->pausable)
			return fail(ERROR_INVALID_SERVICE_CONTROL);
		s->state = control == 2 ? SERVICE_PAUSED : SERVICE_RUNNING;
	}
	else if (control < 128 || control > 255)
		return fail(ERROR_INVALID_SERVICE_CONTROL);
	save(table, n);
	fill_status(s, status);
	return 1;
}

/* All services in one call; the names follow the records, and each display name is its name. */
int EnumServicesStatusW(handle *manager, int type, int state, unsigned char *buffer, int size,
	int *needed, int *returned, int *resume_handle)
{
	service table[MAX_SERVICES];
	enum_service_status *entries = (enum_service_status *)buffer;
	char *p;
	int n = load(table), i;
	*needed = n * sizeof *entries;
	for (i = 0; i < n; i++)
		*needed += strlen(table[i].name) + 1;
	*returned = 0;
	if (size < *needed)
		return fail(ERROR_MORE_DATA);
	p = (char *)(entries + n);
	for (i = 0; i < n; i++)
	{
		entries[i].name = entries[i].display_name = p;
		p = stpcpy(p, table[i].name) + 1;
		fill_status(&table[i], &entries[i].status);
	}
	*returned = n;
	if (resume_handle != NULL)
		*resume_handle = 0;
	return 1;
}
