/*
 * Stand-in for the one Windows profile function ZalraTix calls, GetPrivateProfileString
 * (VeldaliaFileSystem.GetIniSetting through DllImport("kernel32")), so that the program can read
 * environ.ini under Mono on Linux. Built as libkernel32.so beside the test output.
 *
 * It reads the INI file with Windows' rules: section and key matched ignoring case, the value
 * trimmed, backslashes in the path taken as separators, the default copied when the file, section
 * or key is missing, the result cut to fit the buffer, and the count of characters copied
 * returned. Mono passes the strings as UTF-8 and the result buffer as chars.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *trim(char *text)
{
	char *end;
	while (isspace((unsigned char)*text))
		text++;
	end = text + strlen(text);
	while (end > text && isspace((unsigned char)end[-1]))
		*--end = '\0';
	return text;
}

static int copy_result(const char *value, char *buffer, int size)
{
	int length;
	if (buffer == NULL || size <= 0)
		return 0;
	length = (int)strlen(value);
	if (length > size - 1)
		length = size - 1;
	memcpy(buffer, value, (size_t)length);
	buffer[length] = '\0';
	return length;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
	char *buffer, int size, const char *filePath)
{
	char line[4096];
	char *path, *p, *text, *equals, *close;
	FILE *file;
	int inSection = 0, copied = -1;

	if (def == NULL)
		def = "";
	if (section == NULL || key == NULL || filePath == NULL)
		return copy_result(def, buffer, size);

	path = strdup(filePath);
	for (p = path; *p; p++)
		if (*p == '\\')
			*p = '/';
	file = fopen(path, "r");
	free(path);
	if (file == NULL)
		return copy_result(def, buffer, size);

	while (copied < 0 && fgets(line, sizeof line, file) != NULL)
	{
		text = trim(line);
		if (*text == '[')
		{
			close = strchr(text, ']');
			if (close != NULL)
				*close = '\0';
			inSection = strcasecmp(trim(text + 1), section) == 0;
			continue;
		}
		equals = strchr(text, '=');
		if (!inSection || equals == NULL)
			continue;
		*equals = '\0';
		if (strcasecmp(trim(text), key) == 0)
			copied = copy_result(trim(equals + 1), buffer, size);
	}
	fclose(file);

	return copied < 0 ? copy_result(def, buffer, size) : copied;
}
