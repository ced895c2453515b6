/*
 * Stand-in for the card middleware (CelikApi.dll) and a reader with a card in it.
 * The card is a UTF-8 text file named by the environment variable EID_CARD: one
 * name=value line a field, and portrait= naming an image file beside the card file.
 * Build: gcc -shared -fPIC -o stubs/libCelikApi.so stubs/CelikApi.c
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EID_OK 0
#define EID_ERROR -1
#define EID_NO_CARD -7
#define EID_LACK_DATA -11

typedef struct
{
	char docRegNo[9];
	int docRegNo_len;
	char issuingDate[10];
	int issuingDate_len;
	char expiryDate[10];
	int expiryDate_len;
	char issuingAuthority[100];
	int issuingAuthority_len;
} EID_DOCUMENT_DATA;

typedef struct
{
	char personalNumber[13];
	int personalNumber_len;
	char surname[200];
	int surname_len;
	char givenName[200];
	int givenName_len;
	char parentGivenName[200];
	int parentGivenName_len;
	char sex[2];
	int sex_len;
	char placeOfBirth[200];
	int placeOfBirth_len;
	char stateOfBirth[200];
	int stateOfBirth_len;
	char dateOfBirth[10];
	int dateOfBirth_len;
	char communityOfBirth[200];
	int communityOfBirth_len;
} EID_FIXED_PERSONAL_DATA;

typedef struct
{
	char state[100];
	int state_len;
	char community[200];
	int community_len;
	char place[200];
	int place_len;
	char street[200];
	int street_len;
	char houseNumber[20];
	int houseNumber_len;
	char houseLetter[8];
	int houseLetter_len;
	char entrance[10];
	int entrance_len;
	char floor[6];
	int floor_len;
	char apartmentNumber[12];
	int apartmentNumber_len;
} EID_VARIABLE_PERSONAL_DATA;

typedef struct
{
	unsigned char portrait[20480];
	int portrait_len;
} EID_PORTRAIT;

/* The open card: its path and its whole text, or NULL */
static char *cardPath;
static char *card;

int EidStartup(int nApiVersion)
{
	return EID_OK;
}

int EidCleanup(void)
{
	return EID_OK;
}

/* Reads a whole file into buf (at most size bytes); returns its length, -1 if unreadable, -2 if too long */
static long readFile(const char *path, void *buf, long size)
{
	FILE *f = fopen(path, "rb");
	if (f == NULL)
		return -1;
	long len = fread(buf, 1, size, f);
	int more = fgetc(f) != EOF;
	int failed = ferror(f);
	fclose(f);
	return failed ? -1 : more ? -2 : len;
}

int EidEndRead(void)
{
	free(card);
	free(cardPath);
	card = cardPath = NULL;
	return EID_OK;
}

int EidBeginRead(const char *reader)
{
	const char *path = getenv("EID_CARD");
	FILE *f = path != NULL ? fopen(path, "rb") : NULL;
	EidEndRead();
	if (f == NULL)
		return EID_NO_CARD;
	fseek(f, 0, SEEK_END);
	long size = ftell(f);
	rewind(f);
	card = size >= 0 ? calloc((unsigned long)size + 1, 1) : NULL;
	if (card != NULL && fread(card, 1, size, f) == (size_t)size && !ferror(f))
		cardPath = strdup(path);
	fclose(f);
	if (cardPath == NULL)
	{
		EidEndRead();
		return EID_NO_CARD;
	}
	return EID_OK;
}

/* Finds the value of name on the card: its start, and its length in *len; NULL if absent */
static const char *lookup(const char *name, int *len)
{
	size_t n = strlen(name);
	for (const char *line = card; *line; line += strcspn(line, "\n"), line += *line == '\n')
	{
		if (strncmp(line, name, n) == 0 && line[n] == '=')
		{
			const char *value = line + n + 1;
			*len = strcspn(value, "\r\n");
			return value;
		}
	}
	*len = 0;
	return NULL;
}

/* Copies the card's value of name into buf; -1 if it does not fit */
static int field(const char *name, char *buf, int size, int *len)
{
	const char *value = lookup(name, len);
	if (*len > size)
		return -1;
	if (value != NULL)
		memcpy(buf, value, *len);
	return 0;
}

#define FIELD(data, name) \
	if (field(#name, data->name, sizeof data->name, &data->name##_len)) \
		return EID_ERROR;

int EidReadDocumentData(EID_DOCUMENT_DATA *pData)
{
	if (card == NULL)
		return EID_NO_CARD;
	FIELD(pData, docRegNo)
	FIELD(pData, issuingDate)
	FIELD(pData, expiryDate)
	FIELD(pData, issuingAuthority)
	return EID_OK;
}

int EidReadFixedPersonalData(EID_FIXED_PERSONAL_DATA *pData)
{
	if (card == NULL)
		return EID_NO_CARD;
	FIELD(pData, personalNumber)
	FIELD(pData, surname)
	FIELD(pData, givenName)
	FIELD(pData, parentGivenName)
	FIELD(pData, sex)
	FIELD(pData, placeOfBirth)
	FIELD(pData, stateOfBirth)
	FIELD(pData, dateOfBirth)
	FIELD(pData, communityOfBirth)
	return EID_OK;
}

int EidReadVariablePersonalData(EID_VARIABLE_PERSONAL_DATA *pData)
{
	if (card == NULL)
		return EID_NO_CARD;
	FIELD(pData, state)
	FIELD(pData, community)
	FIELD(pData, place)
	FIELD(pData, street)
	FIELD(pData, houseNumber)
	FIELD(pData, houseLetter)
	FIELD(pData, entrance)
	FIELD(pData, floor)
	FIELD(pData, apartmentNumber)
	return EID_OK;
}

/* The image file is named relative to the card file's folder */
int EidReadPortrait(EID_PORTRAIT *pData)
{
	int len;
	if (card == NULL)
		return EID_NO_CARD;
	const char *name = lookup("portrait", &len);
	if (name == NULL)
		return EID_LACK_DATA;
	const char *slash = strrchr(cardPath, '/');
	int dirLen = slash ? slash - cardPath + 1 : 0;
	char *path = malloc(dirLen + len + 1);
	if (path == NULL)
		return EID_ERROR;
	sprintf(path, "%.*s%.*s", dirLen, cardPath, len, name);
	long size = readFile(path, pData->portrait, sizeof pData->portrait);
	free(path);
	if (size == -2)
		return EID_ERROR;
	if (size < 0)
		return EID_LACK_DATA;
	pData->portrait_len = size;
	return EID_OK;
}
