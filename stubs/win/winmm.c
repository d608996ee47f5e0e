/*
 * Stand-in for winmm.dll under Mono: system sounds (PlaySound with an alias) are not played.
 * Built as libwinmm.so.
 */
int PlaySoundW(const void *sound, void *module, int flags) { return 1; }
