@echo off
rem Stand-in for the analysis engine that the workflow service starts (profile setting
rem analysis.engine): it records its arguments and the time in engine_run.txt in the batch
rem folder, its first argument.
>"%~1\engine_run.txt" echo arguments: %*
>>"%~1\engine_run.txt" echo time: %DATE% %TIME%
exit /b 0
