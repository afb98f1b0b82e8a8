/* Stand-in for canlib32.dll, the CAN interface's driver library: no driver, but its entry points
   working on one virtual bus of two channels inside the calling process. */
#include <stdio.h>
#include <string.h>
#include <time.h>
typedef unsigned int uint;
typedef unsigned long long u64;
enum { NH = 8, NQ = 64, NB = 8, NP = 16, MAJOR = 1, MINOR = 0 };
typedef struct { int id; unsigned char d[8]; uint dlc, flag, time; } frame;
typedef struct { int freq; uint t1, t2, sjw, ns, sy; } bus;
typedef struct { int type, on; uint flags, code, mask, period; u64 next; frame f; } objbuf;
typedef struct { int open, on, line, res, *win; uint driver, notify, code[2], mask[2], n, ov; bus b; frame q[NQ]; objbuf ob[NB]; } handle;
typedef struct { char name[32]; int ch; bus b; } param;
static handle H[NH];
static param P[NP], K[NP];
static int inited, np, nk;
static int rates[] = { 1000000, 500000, 250000, 125000, 100000, 62500, 50000, 83333, 10000 };
static char *texts[33] = { "No error", "Error in parameter", "No message", "Not found", [7] = "Timeout",
  "Library not initialized", "No more handles", "Invalid handle", [32] = "Not implemented" };

static u64 us(void) { struct timespec t; clock_gettime(CLOCK_MONOTONIC, &t); return t.tv_sec * 1000000ULL + t.tv_nsec / 1000; }
static int send(handle *c, frame *f);
static void tick(void) {
  u64 t = us();
  for (handle *c = H; c < H + NH; c++) for (objbuf *b = c->ob; c->open && b < c->ob + NB; b++)
    for (; b->on && b->type == 2 && b->period && b->next <= t; b->next += b->period) send(c, &b->f);
}
static handle *get(int h) { tick(); return (uint)h < NH && H[h].open ? H + h : 0; }
#define C handle *c = get(h); if (!c) return -10;
#define B C; if ((uint)i >= NB || !c->ob[i].type) return -1; objbuf *b = c->ob + i;
#define E(i) if ((uint)(i) >= (uint)np) return -1;
static int make(frame *f, int id, void *m, uint dlc, uint flag) {
  if (dlc > 8) return -1;
  *f = (frame){ id, {0}, dlc, flag, us() / 1000 }; memcpy(f->d, m, dlc); return 0;
}
static void queue(handle *c, frame *f) {
  int x = !!(f->flag & 4);
  if ((f->id ^ c->code[x]) & c->mask[x]) return;
  if (c->n == NQ) { c->ov++; return; }
  c->q[c->n++] = *f;
  if (c->notify & 1 && c->win) *c->win = 32000;
  for (objbuf *b = c->ob; b < c->ob + NB; b++)
    if (b->on && b->type == 1 && !((f->id ^ b->code) & b->mask) && (!(b->flags & 1) || f->flag & 1)) send(c, &b->f);
}
static int send(handle *c, frame *f) {
  if (!c->on) return -8;
  if (c->notify & 2 && c->win) *c->win = 32001;
  for (handle *o = H; c->driver > 1 && o < H + NH; o++) if (o != c && o->open && o->on) queue(o, f);
  return 0;
}
static int find(handle *c, int *id) { for (uint i = 0; i < c->n; i++) if (!id || c->q[i].id == *id) return i; return -1; }
static int wait(handle *c, int *id, uint ms) {
  struct timespec t = { 0, 1000000 };
  for (u64 end = us() + ms * 1000ULL;; tick(), nanosleep(&t, 0)) { int i = find(c, id); if (i >= 0 || us() >= end) return i; }
}
static int take(handle *c, int i, int *id, void *m, uint *dlc, uint *fl, uint *t) {
  if (i < 0) return -2;
  frame *f = c->q + i;
  if (id) *id = f->id;
  memcpy(m, f->d, f->dlc); *dlc = f->dlc; *fl = f->flag; *t = f->time;
  memmove(f, f + 1, (--c->n - i) * sizeof *f); return 0;
}
static int getbus(bus *b, int *freq, uint *t1, uint *t2, uint *sjw, uint *ns) { *freq = b->freq; *t1 = b->t1; *t2 = b->t2; *sjw = b->sjw; *ns = b->ns; return 0; }

void canInitializeLibrary(void) { memset(H, 0, sizeof H); memcpy(P, K, sizeof P); np = nk; inited = 1; }
int canUnloadLibrary(void) { memset(H, 0, sizeof H); inited = 0; return 0; }
unsigned short canGetVersion(void) { return MAJOR << 8 | MINOR; }
uint canGetVersionEx(uint item) { return item < 2 ? canGetVersion() : item == 2 ? MAJOR << 16 | MINOR : 0; }
int canProbeVersion(int h, int major, int minor, int oem, uint flags) { C; return MAJOR > major || (MAJOR == major && MINOR >= minor); }
int canGetNumberOfChannels(int *n) { if (!inited) return -8; *n = 2; return 0; }
int canGetChannelData(int ch, int item, void *buf, uint size) {
  if ((uint)ch > 1) return -3;
  if (item != 13) return -32;
  snprintf(buf, size, "Virtual channel %d", ch); return 0;
}
int kvReadDeviceCustomerData(int h, int user, int item, void *data, uint size) { C; memset(data, 0, size); return 0; }
int canOpenChannel(int ch, int flags) {
  if (!inited) return -8;
  if ((uint)ch > 1) return -3;
  for (int h = 0; h < NH; h++) if (!H[h].open) { H[h] = (handle){ .open = 1, .driver = 4 }; return h; }
  return -9;
}
int canClose(int h) { C; c->open = 0; return 0; }
int canBusOn(int h) { C; c->on = 1; return 0; }
int canBusOff(int h) { C; c->on = 0; return 0; }
int canResetBus(int h) { C; c->n = c->ov = 0; return 0; }
int canTranslateBaud(int *freq, uint *t1, uint *t2, uint *sjw, uint *ns, uint *sy) {
  if (*freq > -1 || *freq < -9) return -1;
  *freq = rates[-*freq - 1]; *t1 = 4; *t2 = 3; *sjw = 1; *ns = 1; *sy = 0; return 0;
}
int canSetBusParams(int h, int freq, uint t1, uint t2, uint sjw, uint ns, uint sy) {
  C; if (freq < 0 && canTranslateBaud(&freq, &t1, &t2, &sjw, &ns, &sy)) return -1;
  c->b = (bus){ freq, t1, t2, sjw, ns, sy }; return 0;
}
int canGetBusParams(int h, int *freq, uint *t1, uint *t2, uint *sjw, uint *ns, uint *sy) { C; *sy = c->b.sy; return getbus(&c->b, freq, t1, t2, sjw, ns); }
int canSetBusParamsC200(int h, unsigned char btr0, unsigned char btr1) {
  uint brp = (btr0 & 0x3F) + 1, t1 = (btr1 & 0x0F) + 1, t2 = ((btr1 >> 4) & 7) + 1;
  return canSetBusParams(h, 8000000 / (brp * (1 + t1 + t2)), t1, t2, (btr0 >> 6) + 1, btr1 & 0x80 ? 3 : 1, 0);
}
int canSetBusOutputControl(int h, uint driver) { C; c->driver = driver; return 0; }
int canGetBusOutputControl(int h, uint *driver) { C; *driver = c->driver; return 0; }
int canSetDriverMode(int h, int line, int res) { C; c->line = line; c->res = res; return 0; }
int canGetDriverMode(int h, int *line, int *res) { C; *line = c->line; *res = c->res; return 0; }
int canWrite(int h, int id, void *m, uint dlc, uint flag) { C; frame f; return make(&f, id, m, dlc, flag) ? -1 : send(c, &f); }
int canWriteSync(int h, uint ms) { C; return 0; }
int canWriteWait(int h, int id, void *m, uint dlc, uint flag, uint ms) { int r = canWrite(h, id, m, dlc, flag); return r ? r : canWriteSync(h, ms); }
int canRead(int h, int *id, void *m, uint *dlc, uint *fl, uint *t) { C; return take(c, find(c, 0), id, m, dlc, fl, t); }
int canReadWait(int h, int *id, void *m, uint *dlc, uint *fl, uint *t, uint ms) { C; return take(c, wait(c, 0, ms), id, m, dlc, fl, t); }
int canReadSync(int h, uint ms) { C; return wait(c, 0, ms) < 0 ? -7 : 0; }
int canWaitForEvent(int h, uint ms) { return canReadSync(h, ms); }
uint canReadTimer(int h) { C; return us() / 1000; }
int canReadSpecific(int h, int id, void *m, uint *dlc, uint *fl, uint *t) { C; return take(c, find(c, &id), 0, m, dlc, fl, t); }
int canReadSpecificSkip(int h, int id, void *m, uint *dlc, uint *fl, uint *t) {
  C; int i = find(c, &id);
  if (i < 0) { c->n = 0; return -2; }
  memmove(c->q, c->q + i, (c->n -= i) * sizeof *c->q); return take(c, 0, 0, m, dlc, fl, t);
}
int canReadSyncSpecific(int h, int id, uint ms) { C; return wait(c, &id, ms) < 0 ? -7 : 0; }
int canAccept(int h, int envelope, uint flag) {
  C; if (flag < 3 || flag > 6) return -1;
  (flag & 1 ? c->code : c->mask)[flag > 4] = envelope; return 0;
}
int canReadStatus(int h, uint *flags) { C; *flags = (c->on ? 0x8 : 0x2) | (c->n ? 0x20 : 0) | (c->ov ? 0x400 : 0); return 0; }
int canReadErrorCounters(int h, uint *tx, uint *rx, uint *ov) { C; *tx = *rx = 0; *ov = c->ov; return 0; }
int canGetErrorText(int code, char *buf, uint size) { snprintf(buf, size, "%s", code <= 0 && code >= -32 && texts[-code] ? texts[-code] : "Unknown error"); return 0; }
int canSetNotify(int h, int *win, uint flags) { C; c->win = win; c->notify = flags; return 0; }
int canIoCtl(int h, uint func, void *buf, uint len) {
  C; if (func == 8) *(uint *)buf = c->n; else if (func == 10) c->n = 0; else return -32;
  return 0;
}
int canObjBufAllocate(int h, int type) {
  C; if (type != 1 && type != 2) return -1;
  for (int i = 0; i < NB; i++) if (!c->ob[i].type) { c->ob[i] = (objbuf){ .type = type }; return i; }
  return -9;
}
int canObjBufFree(int h, int i) { B; b->type = 0; return 0; }
int canObjBufFreeAll(int h) { C; memset(c->ob, 0, sizeof c->ob); return 0; }
int canObjBufWrite(int h, int i, int id, void *m, uint dlc, uint flags) { B; return make(&b->f, id, m, dlc, flags); }
int canObjBufSetFilter(int h, int i, uint code, uint mask) { B; b->code = code; b->mask = mask; return 0; }
int canObjBufSetFlags(int h, int i, uint flags) { B; b->flags = flags; return 0; }
int canObjBufSetPeriod(int h, int i, uint period) { B; b->period = period; b->next = us() + period; return 0; }
int canObjBufEnable(int h, int i) { B; b->on = 1; b->next = us() + b->period; return 0; }
int canObjBufDisable(int h, int i) { B; b->on = 0; return 0; }
int canObjBufSendBurst(int h, int i, uint n) { B; int r = 0; while (n-- && !r) r = send(c, &b->f); return r; }
int canParamGetCount(void) { return np; }
int canParamCreateNewEntry(void) { if (np == NP) return -9; P[np] = (param){ 0 }; return np++; }
int canParamDeleteEntry(int i) { E(i); memmove(P + i, P + i + 1, (--np - i) * sizeof *P); return 0; }
int canParamSwapEntries(int i, int j) { E(i); E(j); param t = P[i]; P[i] = P[j]; P[j] = t; return 0; }
int canParamGetName(int i, char *buf, int size) { E(i); snprintf(buf, size, "%s", P[i].name); return 0; }
int canParamSetName(int i, char *name) { E(i); snprintf(P[i].name, sizeof P[i].name, "%s", name); return 0; }
int canParamFindByName(char *name) { for (int i = 0; i < np; i++) if (!strcmp(P[i].name, name)) return i; return -3; }
int canParamGetChannelNumber(int i) { E(i); return P[i].ch; }
int canParamSetChannelNumber(int i, int ch) { E(i); P[i].ch = ch; return 0; }
int canParamGetBusParams(int i, int *freq, uint *t1, uint *t2, uint *sjw, uint *ns) { E(i); return getbus(&P[i].b, freq, t1, t2, sjw, ns); }
int canParamSetBusParams(int i, int freq, uint t1, uint t2, uint sjw, uint ns) { E(i); P[i].b = (bus){ freq, t1, t2, sjw, ns }; return 0; }
int canParamCommitChanges(void) { memcpy(K, P, sizeof P); nk = np; return 0; }
