namespace SYDENOR.VTS { }
