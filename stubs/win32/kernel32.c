/*
 * Stand-in per GlobalLock/GlobalUnlock di kernel32.dll (Windows), che qui non esiste.
 * I blocchi HGLOBAL dati da ole32 (stand-in) sono già memoria: bloccarli restituisce il loro indirizzo.
 */
void *GlobalLock(void *block) { return block; }
int GlobalUnlock(void *block) { return 0; }
