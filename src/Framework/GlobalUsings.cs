// Some files name the random helpers RandomUtil; this alias points that name at the one class.
global using RandomUtil = Framework.RandomUtils;
