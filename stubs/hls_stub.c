/* Stand-in for the vendor driver libraries of the HLS boards (HlsUsb, HlsNfs, HlsPCI, HlsPCIE,
 * HlsPCI2), which these machines lack. Built once per kind with -DKIND_USB, -DKIND_NFS,
 * -DKIND_PCI, -DKIND_PCIE or -DKIND_PCI2. The connected boards are the lines "<KIND> <ID>" of
 * the file named by HLS_BOARDS, read again at each search and open. Each board keeps its
 * register memory for the life of the process, and each SA's DO word is wired back to its DI. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

#if defined(KIND_USB)
#define KIND "USB"
#define FN(n) n
#elif defined(KIND_NFS)
#define KIND "NFS"
#define FN(n) NFS_##n
#elif defined(KIND_PCI)
#define KIND "PCI"
#define FN(n) PCI_##n
#elif defined(KIND_PCIE)
#define KIND "PCIE"
#define FN(n) PCIE_##n
#else
#define KIND "PCI2"
#define FN(n) PCI2_##n
#endif

#define REG_WORDS (0x0600 / 2)
#define ERR_HANDLE 1
#define ERR_ADDRESS 2
#define ERR_CHIP 3

struct board {
	int id, open, running;
	unsigned int int0_count;
	unsigned short reg[2][REG_WORDS];
};

static struct board boards[256];
static int board_total;
static unsigned int last_error;

/* IDs of the boards of this kind in the file, in file order */
static int read_boards(unsigned char *ids)
{
	const char *path = getenv("HLS_BOARDS");
	FILE *f = path ? fopen(path, "r") : NULL;
	char kind[16];
	int id, count = 0;
	if (!f) return 0;
	while (count < 255 && fscanf(f, "%15s %d", kind, &id) == 2)
		if (strcmp(kind, KIND) == 0) ids[count++] = (unsigned char)id;
	fclose(f);
	return count;
}

static int fail(unsigned int code)
{
	last_error = code;
	return 0;
}

static struct board *board_of(void *h)
{
	intptr_t n = (intptr_t)h;
	if (n < 1 || n > board_total || !boards[n - 1].open) return NULL;
	return &boards[n - 1];
}

static int read_word(void *h, int chip, unsigned int addr, unsigned short *data)
{
	struct board *b = board_of(h);
	if (!b) return fail(ERR_HANDLE);
	if (addr >= 0x0600 || addr & 1) return fail(ERR_ADDRESS);
	*data = b->reg[chip][addr / 2];
	return 1;
}

static int write_word(void *h, int chip, unsigned int addr, unsigned short data)
{
	struct board *b = board_of(h);
	if (!b) return fail(ERR_HANDLE);
	if (addr >= 0x0600 || addr & 1) return fail(ERR_ADDRESS);
	b->reg[chip][addr / 2] = data;
	if (addr >= 0x080 && addr < 0x100) b->reg[chip][(addr + 0x080) / 2] = data;
	return 1;
}

static int reset(void *h, int chip)
{
	struct board *b = board_of(h);
	if (!b) return fail(ERR_HANDLE);
	if (chip < 0) memset(b->reg, 0, sizeof b->reg);
	else memset(b->reg[chip], 0, sizeof b->reg[chip]);
	b->running = 0;
	return 1;
}

unsigned short FN(HlsGetVersion)(void)
{
	return 0x0100;
}

int FN(HlsSearchBoard)(unsigned char *find_count, unsigned char *find_id_list)
{
	*find_count = (unsigned char)read_boards(find_id_list);
	return 1;
}

void *FN(HlsOpenHandle)(int index)
{
	unsigned char ids[255];
	int i, count = read_boards(ids);
	if (index < 0 || index >= count) {
		fail(ERR_HANDLE);
		return (void *)-1;
	}
	for (i = 0; i < board_total && boards[i].id != ids[index]; i++)
		;
	if (i == board_total) boards[board_total++].id = ids[index];
	boards[i].open = 1;
	return (void *)(intptr_t)(i + 1);
}

int FN(HlsCloseHandle)(void *h)
{
	struct board *b = board_of(h);
	if (!b) return fail(ERR_HANDLE);
	b->open = 0;
	return 1;
}

unsigned int FN(HlsGetLastError)(void)
{
	return last_error;
}

#if defined(KIND_PCI2)
int FN(HlsReadWord)(void *h, unsigned short chip, unsigned int addr, unsigned short *data)
{
	if (chip != 1 && chip != 2) return fail(ERR_CHIP);
	return read_word(h, chip - 1, addr, data);
}

int FN(HlsWriteWord)(void *h, unsigned short chip, unsigned int addr, unsigned short data)
{
	if (chip != 1 && chip != 2) return fail(ERR_CHIP);
	return write_word(h, chip - 1, addr, data);
}

int FN(HlsResetChip)(void *h, unsigned short chip)
{
	if (chip != 1 && chip != 2) return fail(ERR_CHIP);
	return reset(h, chip - 1);
}
#else
int FN(HlsReadWord)(void *h, unsigned int addr, unsigned short *data)
{
	return read_word(h, 0, addr, data);
}

int FN(HlsWriteWord)(void *h, unsigned int addr, unsigned short data)
{
	return write_word(h, 0, addr, data);
}
#endif

#if defined(KIND_USB) || defined(KIND_NFS)
int FN(HlsStartAutoTrans)(void *h, unsigned short monitoring_time)
{
	struct board *b = board_of(h);
	if (!b) return fail(ERR_HANDLE);
	b->running = 1;
	return 1;
}

int FN(HlsResetMKY36)(void *h)
{
	return reset(h, -1);
}
#endif

#if defined(KIND_USB)
int FN(HlsGetFirmwareVersion)(void *h)
{
	return board_of(h) ? 0x0200 : fail(ERR_HANDLE);
}
#endif

#if defined(KIND_PCI) || defined(KIND_PCIE)
int FN(HlsResetBoard)(void *h)
{
	return reset(h, -1);
}
#endif

#if defined(KIND_PCI)
int FN(HlsGetInt0StatusInfo)(void *h, unsigned char *status)
{
	return read_word(h, 0, 0x0586, (unsigned short *)status);
}

int FN(HlsClearInt0StatusInfo)(void *h)
{
	return write_word(h, 0, 0x0586, 0);
}

int FN(HlsClearInt0Counter)(void *h)
{
	struct board *b = board_of(h);
	if (!b) return fail(ERR_HANDLE);
	b->int0_count = 0;
	return 1;
}
#endif
