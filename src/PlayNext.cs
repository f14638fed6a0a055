// PlayNext is the name the program's own library had before it became ZaldeTia; FacebookButton
// still names its HTTP class PlayNext.HTTP. The alias makes both names the same classes.
global using PlayNext = ZaldeTia;
